using System.Collections.Generic;

namespace Calnoren.Common.Base
{
    /// <summary>
    /// 分选抓配置接口
    /// </summary>
    public interface ISortPickConfig
    {
        /// <summary>
        /// 获取或设置分选抓轴数:2/3
        /// </summary>
        int AxisNum { get; set; }

        /// <summary>
        /// 获取或设置分选编码器脉冲是否反向
        /// </summary>
        bool IsSortEncReverse { get; set; }

        /// <summary>
        /// 获取或设置拍照IO触发时长 单位ms
        /// </summary>
        int CameraTriggerTime { get; set; }

        /// <summary>
        /// 获取或设置吹气IO触发时长 单位ms
        /// </summary>
        int BlowTriggerTime { get; set; }

        /// <summary>
        /// 获取或设置吹气触发位置相对于拍照触发位置的最小脉冲偏移量
        /// </summary>
        int MinPieceInterval_Pulse { get; set; }

        /// <summary>
        /// 获取或设置吹气触发位置相对于拍照触发位置的最小时间偏移量
        /// </summary>
        int MinPieceInterval_Time { get; set; }

        /// <summary>
        /// 获取或设置最小产品宽度 单位：编码器脉冲
        /// </summary>
        int MinPieceWidth { get; set; }

        /// <summary>
        /// 获取或设置编码器模拟运动速度 单位:mm/s
        /// </summary>
        double EncVel { get; set; }

        /// <summary>
        /// 获取或设置在各个拍照触发信号位置触发运动卡拍照的集合 可配置多个触发信号 当信号接收时 按照此集合配置触发
        /// </summary>
        List<ISortPickTrigger> CameraTriggers { get; set; }

        /// <summary>
        /// 获取或设置在各个吹气触发信号位置触发运动卡吹气的集合 可配置多个触发信号 当信号接收时 按照此集合配置触发
        /// </summary>
        List<ISortPickTrigger> BlowTriggers { get; set; }

        /// <summary>
        /// 获取或设置分选抓相机是否与产品中心对齐
        /// </summary>
        bool AlignWithPieceCenter { get; set; }

        /// <summary>
        /// 图像捕获输出参数
        /// </summary>
        ICaptureOutputParam CaptureParam { get; set; }

        /// <summary>
        /// 是否界面实时监控轴位置
        /// </summary>
        bool IsMonitorAxisPosition { get; set; }


        /// <summary>
        /// 吹气提前距离
        /// </summary>
        int BlowOrderAheadDistance { get; set; }
    }

    /// <summary>
    /// 分选抓单个触发配置接口
    /// </summary>
    public interface ISortPickTrigger
    {
        /// <summary>
        /// 传送带边沿触发时当前编码器值 + 触发偏移量 (>0) 触发 单位：脉冲
        /// </summary>
        int TriggerDistance { get; set; }

        /// <summary>
        /// 当前触发器是否生效
        /// </summary>
        bool IsEnableTrigger { get; set; }

        /// <summary>
        /// 触发时输出的IO索引
        /// </summary>
        int TriggerIOIndex { get; set; }

        /// <summary>
        /// 实例复制
        /// </summary>
        /// <returns>ISortPickTrigger</returns>
        ISortPickTrigger Copy();
    }
}
