using System;

namespace Calnoren.Common.Base
{
    /// <summary>
    /// Halcon工具复位来源
    /// </summary>
    public enum ResetHalconToolentrance
    {
        None = 0,
    }

    /// <summary>
    /// 图片数据来源枚举
    /// </summary>
    public enum ImageSourceLevel
    {
        /// <summary>
        /// 当前图片
        /// </summary>
        [Model.ResDescription("当前图片")]
        CurrentImage = 1,

        /// <summary>
        /// 上级图片
        /// </summary>
        [Model.ResDescription("上级图片")]
        TopLevelImage = 2
    }

    /// <summary>
    /// 继承网络结果类型枚举
    /// </summary>
    public enum InheritBaseOption
    {
        /// <summary>
        /// 继承一级网络结果
        /// </summary>
        [Model.ResDescription("一级网络结果")]
        Level1 = 0,

        /// <summary>
        /// 继承二级网络结果
        /// </summary>
        [Model.ResDescription("二级网络结果")]
        Level2 = 1,
    }

    /// <summary>
    /// CCD继承选项枚举
    /// </summary>
    [Flags]
    public enum InheriteOption
    {
        /// <summary>
        /// 不继承
        /// </summary>
        [Model.ResDescription("不继承")]
        NoneInherite = 0,

        /// <summary>
        /// 仅继承点位
        /// </summary>
        [Model.ResDescription("仅继承点位")]
        InheritePoints = 1,

        /// <summary>
        /// 仅继承名称
        /// </summary>
        [Model.ResDescription("仅继承名称")]
        InheriteName = 2,

        /// <summary>
        /// 全部继承
        /// </summary>
        [Model.ResDescription("全部继承")]
        InheriteAll = 3,
    }

    /// <summary>
    /// 传递选项枚举
    /// </summary>
    public enum TransmitOption
    {
        /// <summary>
        /// 禁用
        /// </summary>
        [Model.ResDescription("禁用")]
        NoneInherite = 0,

        /// <summary>
        /// 数据输入
        /// </summary>
        [Model.ResDescription("数据输入")]
        InPut = 1,

        /// <summary>
        /// 数据输出
        /// </summary>
        [Model.ResDescription("数据输出")]
        output = 2,
    }

    /// <summary>
    /// 协议消息交互类型枚举
    /// </summary>
    public enum RobotMsgType
    {
        /// <summary>
        /// 发送
        /// </summary>
        [Model.ResDescription("发送")]
        Send = 1,

        /// <summary>
        /// 接收
        /// </summary>
        [Model.ResDescription("接收")]
        Rec = 2,
    }
}
