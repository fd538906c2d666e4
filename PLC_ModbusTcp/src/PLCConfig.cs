/*
 * Defines the configuration types for the Modbus TCP PLC device. The operation config adds nothing
 * to its base. The initial config holds the PLC's IP, port (502 by default), unit number, default
 * register code ("4") and whether polling and item operations use separate connections. The
 * Category, Description and DisplayName attributes set how each property is labelled in a property
 * editor.
 */
using Calnoren.Common.Base;
using Calnoren.Common.Helper;
using System.ComponentModel;

namespace PLC_ModbusTcp
{
    [DeviceAttribute("PLC_ModbusTcp", "Modbus通讯PLC", EnumHelper.DeviceAttributeType.OperationConfig)]
    public class PLC_ModbusTcpOperationConfig : PLCOperationConfigBase
    {
    }

    [DeviceAttribute("PLC_ModbusTcp", "Modbus通讯PLC", EnumHelper.DeviceAttributeType.InitialConfig)]
    public class PLC_ModbusTcpInitialConfig : PLCInitialConfigBase
    {
        #region PLC配置

        [Category("PLC设置")]
        [Description("PLCIP地址")]
        [DisplayName("PLC IP")]
        public string PLCIpAddress { get; set; }

        [Category("PLC设置")]
        [Description("PLC端口号")]
        [DisplayName("PLC端口")]
        [DefaultValue(502)]
        public int PLCPort { get; set; } = 502;

        [Category("PLC设置")]
        [Description("PLC节点号")]
        [DisplayName("PLC节点")]
        public int PLCUnitNum { get; set; } = 1;

        [Category("事件地址设置")]
        [Description("地址类型，监听寄存器代码")]
        [DisplayName("监听寄存器代码")]
        public override string RegisterCode { get; set; } = "4";

        /// <summary>
        /// When false, the driver sends ReadItem and WriteItem requests over the scan connection
        /// under a lock instead of opening a second socket.
        /// </summary>
        [Category("连接设置")]
        [Description("监听连接和操作连接是否独立连接，true：各自建立通信连接 false：使用公共连接")]
        [DisplayName("独立连接")]
        public bool IsSeperatedConnection { get; set; } = true;

        #endregion 配置
    }
}
