namespace Calnoren.Common.Base
{
    /// <summary>
    /// 机器人交互消息接口
    /// </summary>
    public interface IRobotMsg
    {
        /// <summary>
        /// 获取或设置消息类型 
        /// </summary>
        RobotMsgType Type { get; set; }

        /// <summary>
        /// 获取或设置消息ID 由消息原因传入获取 长度2个字节
        /// </summary>
        int ID { get; set; }

        /// <summary>
        /// 获取或设置发送指令类型
        /// </summary>
        RobotMsgAction Action { get; set; }

        /// <summary>
        /// 将当前消息实例转换为字节数组可传输消息
        /// </summary>
        /// <returns>字节数组</returns>
        byte[] GetMsgBytes(string seperator, string endChar, out string dataStr);
    }

    /// <summary>
    /// 机器人指令枚举
    /// </summary>
    public enum RobotMsgAction
    {
        Move = 1,
        Unload = 2,
        Load = 3,
        GetPosition = 4,
        BasePoint = 5,
        IOSet = 6,
        IOQuery = 7,
        Calibration = 9,
        StandardPoint = 10,
        SetMinHeight = 12,
    }
}
