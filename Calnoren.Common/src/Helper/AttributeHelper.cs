/*
 * Declares three attribute classes that attach metadata to code elements: a switch name with its
 * on-status, a display element with description, icon path and toolbar flag, and a process code
 * with a device attribute type.
 */
using System;

namespace Calnoren.Common.Helper
{
    /// <summary>
    /// 开关显示属性
    /// </summary>
    public class SwitchDisplayAttribute : Attribute
    {
        public string SwitchName { get; set; }

        /// <summary>
        /// Defaults to true, but the only constructor always assigns it from its status argument.
        /// </summary>
        public bool SwithOnStatus { get; set; } = true;

        public SwitchDisplayAttribute(string name, bool status)
        {
            this.SwitchName = name;
            this.SwithOnStatus = status;
        }
    }

    /// <summary>
    /// 子元素属性
    /// </summary>
    public class ElementAttribute : Attribute
    {
        public string Name { get; set; }

        public string Desc { get; set; }

        public string IconPath { get; set; }

        public bool IsShowInToolBar { get; set; }

        /// <summary>
        /// When name is omitted, CallerMemberName makes the compiler pass the name of the member
        /// the attribute is applied to.
        /// </summary>
        public ElementAttribute(string desc, string iconPath, bool isShowInToolBar = true, [System.Runtime.CompilerServices.CallerMemberName] string name = "")
        {
            this.Name = name;
            this.Desc = desc;
            this.IconPath = iconPath;
            this.IsShowInToolBar = isShowInToolBar;
        }
    }

    /// <summary>
    /// 工序属性
    /// </summary>
    public class ProcessAttribute : Attribute
    {
        public string ProcessCode { get; set; }

        public EnumHelper.DeviceAttributeType AttrType { get; set; }

        public ProcessAttribute(string stationCode, EnumHelper.DeviceAttributeType attrType)
        {
            // The stationCode argument is stored as ProcessCode.
            this.ProcessCode = stationCode;
            this.AttrType = attrType;
        }
    }
}
