using static Calnoren.Common.Helper.EnumHelper;

namespace Calnoren.Common.Helper {
    /// <summary>
    ///     设备的属性特征
    /// </summary>
    public class DeviceAttribute : Attribute {
        /// <summary>
        ///     初始化设备属性特征信息
        /// </summary>
        /// <param name="typeDesc">设备类型描述</param>
        /// <param name="typeCode">设备类型代码</param>
        /// <param name="attrType">attr类型0：ini初始化 1：automation</param>
        public DeviceAttribute(string typeCode, string typeDesc, DeviceAttributeType attrType) {
            TypeCode = typeCode;
            TypeDescription = typeDesc;
            AttrType = attrType;
        }

        /// <summary>
        ///     设备类型
        /// </summary>
        public string TypeCode { get; set; }

        /// <summary>
        ///     设备类型描述
        /// </summary>
        public string TypeDescription { get; set; }

        /// <summary>
        ///     attr类型
        /// </summary>
        public DeviceAttributeType AttrType { get; set; }
    }

    /// <summary>
    ///     进程接口特征
    /// </summary>
    public class PreStateAttribute : Attribute {
        /// <summary>
        ///     成功状子许的前置状态
        /// </summary>
        public int PreState { get; set; }

        /// <summary>
        ///     初始化特征
        /// </summary>
        /// <param name="_preState"></param>
        public PreStateAttribute(int _preState) {
            PreState = _preState;
        }

        /// <summary>
        ///     检查先决条件是否合法
        /// </summary>
        /// <param name="currentState"></param>
        /// <returns></returns>
        public bool CheckPreStateValid(int currentState) {
            // This is true when every bit of currentState is also set in PreState. For example,
            // PreState 0b0110 accepts 0b0100 and 0b0110, but not 0b0101. A currentState of 0 is
            // always accepted.
            return (currentState & PreState) == currentState;
        }
    }

    /// <summary>
    ///     配置文件在界面中样式选择器颜色
    /// </summary>
    public class ColorSelectAttribute : Attribute {
        public string SelectedColor { get; set; }

        public ColorSelectAttribute(string selectedColor) {
            SelectedColor = selectedColor;
        }

        public ColorSelectAttribute(System.Drawing.Color color) {
            // Color.ToString gives a text such as "Color [Red]", not a hex code.
            SelectedColor = color.ToString();
        }
    }

    /// <summary>
    ///     字体颜色选择器
    /// </summary>
    public class FontColorSelectAttribute : Attribute {
        public string FontColor { get; set; }

        public string BackColor { get; set; }

        public FontColorSelectAttribute(string fontColor, string backColor) {
            FontColor = fontColor;
            BackColor = backColor;
        }
    }
    /// <summary>
    /// 方法约束特征
    /// </summary>
    public class ProcessMethodAttribute : Attribute {
        /// <summary>
        /// 设备类型
        /// </summary>
        public string DeviceType { get; set; }
        /// <summary>
        /// 方法配置代码
        /// </summary>
        public string MethodCode { get; set; }
        /// <summary>
        /// 方法描述
        /// </summary>
        public string MethodDesc { get; set; }
        /// <summary>
        /// 方法执行角色
        /// </summary>
        public InvokeType InvokeType { get; set; }

        /// <summary>
        /// 方法约束初始化
        /// </summary>
        /// <param name="deviceType">设备类型</param>
        /// <param name="code"></param>
        /// <param name="description"></param>
        public ProcessMethodAttribute(string deviceType, string code, string description, InvokeType invokeType) {
            DeviceType = deviceType;
            MethodCode = code;
            MethodDesc = description;
            // The invoke type records which role may invoke the method.
            this.InvokeType = invokeType;
        }
    }
}
