using System;

namespace Calnoren.Common.Base
{
    /// <summary>
    /// 分拣抓接口
    /// </summary>
    public interface ISortPicker
    {
        /// <summary>
        /// 配置类对象：分拣抓默认配置（路径：设备根目录\GlobalConfig\SortPickConfig.json）参考SpecialConfigBase.Load()
        /// </summary>
        ISortPickConfig SortPickConfig { get; set; }

        /// <summary>
        /// 获取或设置是否自动模式（若为手动模式 则外接相机触发采集结果需独立处理或放弃接收图像）
        /// </summary>
        bool IsAutoMode { get; set; }

        /// <summary>
        /// 获取或设置是否分选抓正在运行
        /// </summary>
        bool IsSortRunning { get; set; }

        /// <summary>
        /// 分选抓初始化（加载配置并初始化） 须在初始化完成之后执行加载方法：沿用启动画面设置载入的设备参考Res\StartResource\ImageDev\CamSetInfo.json
        /// </summary>
        /// <param name="msg">操作消息</param>
        /// <param name="config">分选抓配置类对象</param>
        /// <returns>操作结果</returns>
        bool InitialSortPick(out string msg, ISortPickConfig config = null);

        /// <summary>
        /// 分选抓开始（前提：初始化成功）
        /// </summary>
        /// <param name="msg">操作消息</param>
        /// <returns>操作结果</returns>
        bool StartSort(out string msg);

        /// <summary>
        /// 分选抓停止（前提：执行分选抓开始并执行成功）
        /// </summary>
        /// <param name="msg">操作消息</param>
        /// <returns>操作结果</returns>
        bool StopSort(out string msg);

        /// <summary>
        /// 切换手动/自动模式（前提：初始化成功）
        /// </summary>
        /// <param name="isManualMode">是否手动模式</param>
        /// <param name="msg">操作消息</param>
        /// <returns>操作结果</returns>
        bool SwitchManualMode(bool isManualMode, out string msg);

        /// <summary>
        /// 手动触发拍照（手动模式时）
        /// </summary>    
        /// <param name="triggerIndex">拍照触发器索引</param>
        /// <param name="isOn">是否触发拍照</param>
        /// <param name="msg">操作消息</param>
        /// <returns>操作结果</returns>
        bool SwitchCameraTrigger(int triggerIndex, bool isOn, out string msg);

        /// <summary>
        /// 手动触发吹气（手动模式时）
        /// </summary>    
        /// <param name="triggerIndex">吹气触发器索引</param>
        /// <param name="isOn">是否触发吹气</param>
        /// <param name="msg">操作消息</param>
        /// <returns>操作结果</returns>
        bool SwitchBlowTrigger(int triggerIndex, bool isOn, out string msg);

        /// <summary>
        /// 主动触发吹气（任何模式/分选抓静止/运行均可）
        /// </summary>
        /// <param name="productIndex">待执行的产品位置</param>
        /// <param name="pid">产品ID</param>
        /// <param name="blowIndex">吹气索引</param>
        /// <param name="msg">操作消息</param>
        /// <returns>操作结果</returns>
        bool SetBlow(int productIndex, string pid, int blowIndex, out string msg);

        /// <summary>
        /// 分选抓获取所有IO输出状态（任何模式/分选抓静止/运行均可）
        /// </summary>
        /// <param name="msg">操作消息</param>
        /// <returns>输出转态标志位数值 发送失败或者超时则返回0</returns>
        int GetAllOutputStatus(out string msg);

        /// <summary>
        /// 分选抓设置所有IO输出状态（任何模式/分选抓均可）
        /// </summary>
        /// <param name="outputValue">
        /// 当前控制卡IO输出值
        /// 对所有IO输出标志位置1
        /// 发送失败或者超时则返回false</param>
        /// <param name="msg">操作消息</param>
        /// <returns>操作结果</returns>
        bool SetAllOutputStatus(int outputValue, out string msg);

        /// <summary>
        /// 分选抓设置单个IO输出状态（任何模式/分选抓均可）
        /// </summary>
        /// <param name="outputBit">分选抓端IO输出位置（从0开始）</param>
        /// <param name="isOpen">是否打开IO</param>
        /// <param name="msg">操作消息</param>
        /// <returns>操作结果</returns>
        bool SetOutputBitStatus(int outputBit, bool isOpen, out string msg);

        /// <summary>
        /// 是否输出以触发模式输出图像标志（自动模式下/图像采集完成后事件前）0.本次编码器触发 产品处于拍照工位,1.本次编码器触发 产品处于吹气工位,2.上次编码器触发保存的本次编码器产品 处于拍照工位；3.上次编码器触发保存的本次编码器产品 处于吹气工位
        /// </summary>
        event Action<int, ulong, long> OnCaptureOutput;

        /// <summary>
        /// 运行状态变更通知（自动模式下/图像采集完成后事件前）
        /// </summary>
        event Action OnRunStateChanged;

        /// <summary>
        /// 手动模式变更通知（自动模式下/图像采集完成后事件前）
        /// </summary>
        event Action OnManualModeChanged;

        /// <summary>
        /// 信号触发拍照/吹气时通知（自动模式下/图像采集完成后事件前）
        /// </summary>
        event Action<int, int> OnNewTriggerUpdate;
    }
}
