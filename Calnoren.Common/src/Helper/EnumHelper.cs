/*
 * Declares enumerations for device, I/O, motion, log and UI state, plus reflection helpers that
 * read attributes off enum members. Each helper finds the member's field with GetField(ToString())
 * and then reads a Description, ColorSelect, FontColorSelect or PreState attribute. When the
 * attribute is absent it falls back to the name, Transparent, an empty array or true.
 * GetEnumListByName and GetEnumListByType flatten an enum into items of value, description and
 * name. DeviceState values are powers of two, so its PreState lists can be OR-ed into one int
 * mask, which CheckPreStateValid hands to the attribute.
 */
using Calnoren.Common.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Reflection;
using System.Drawing;

namespace Calnoren.Common.Helper
{
    /// <summary>
    /// 系统定义枚举扩展类
    /// </summary>
    public static class EnumHelper
    {
        /// <summary>
        /// 相机操作模式
        /// </summary>
        public enum CameraOpMode
        {
            /// <summary>
            /// Numbering starts at 1, so default(CameraOpMode) is 0, which names no member;
            /// GetEnumDescription then returns "0".
            /// </summary>
            [ResDescription("单次拍照")]
            SingleSnapShot = 1,
            [ResDescription("视频模式")]
            ContinuousMode = 2,

        }

        /// <summary>
        /// 设备配置属性类型，可用于复合判断
        /// </summary>
        [Flags]
        public enum DeviceAttributeType
        {
            /// <summary>
            /// 设备驱动
            /// </summary>
            [ResDescription("设备驱动")]
            Device = 1,

            /// <summary>
            /// 初始配置
            /// </summary>
            [ResDescription("初始配置")]
            InitialConfig = 2,

            /// <summary>
            /// 操作配置
            /// </summary>
            [ResDescription("操作配置")]
            OperationConfig = 4,

            /// <summary>
            /// 设备配置
            /// </summary>
            [ResDescription("设备配置")]
            DeviceConfig = 8,

            /// <summary>
            /// 输入配置
            /// </summary>
            [ResDescription("输入配置")]
            InputConfig = 16,

            /// <summary>
            /// 初始配置控件
            /// </summary>
            [ResDescription("初始配置控件")]
            InitialConfigCtrl = 32,

            /// <summary>
            /// 操作配置控件
            /// </summary>
            [ResDescription("操作配置控件")]
            OperationConfigCtrl = 64,

            /// <summary>
            /// 设备配置控件
            /// </summary>
            [ResDescription("设备配置控件")]
            DeviceConfigCtrl = 128,

            /// <summary>
            /// 输入配置控件
            /// </summary>
            [ResDescription("输入配置控件")]
            InputConfigCtrl = 256,

            /// <summary>
            /// 运行控件
            /// </summary>
            [ResDescription("运行控件")]
            RunCtrl = 512,

            /// <summary>
            /// 操作配置面板
            /// </summary>
            [ResDescription("操作配置面板")]
            OperationConfigPanel = 1024,
        }

        /// <summary>
        /// 设备状态
        /// </summary>
        public enum DeviceState
        {
            /// <summary>
            /// TBD has no attributes: GetEnumDescription returns "TBD", GetEnumSelectedColor gives
            /// Transparent, GetEnumSelectedFontColor an empty array, and CheckPreStateValid true.
            /// </summary>
            TBD = -1,
            /// <summary>
            /// DSUninit carries no PreState, so CheckPreStateValid accepts a move to it from any
            /// current state.
            /// </summary>
            [ColorSelect("Gray")]
            [FontColorSelect("Black", "White")]
            [ResDescription("DSUninit")]
            DSUninit = 1,
            /// <summary>
            /// States are powers of two so the PreState list can be OR-ed into one int: here
            /// 1|2|4|8|32 = 47, which leaves out only DSPause (16) and includes DSInit itself.
            /// </summary>
            [ColorSelect("Gold")]
            [FontColorSelect("Black", "Gold")]
            [PreState((int)(DSUninit | DSInit | DSOpen | DSClose | DSExcept))]
            [ResDescription("DSInit")]
            DSInit = 2,
            /// <summary>
            /// The allowed-from mask is 2|4|16 = 22: DSInit, DSOpen or DSPause.
            /// </summary>
            [ColorSelect("Lime")]
            [FontColorSelect("Black", "Lime")]
            [PreState((int)(DSInit | DSOpen | DSPause))]
            [ResDescription("DSOpen")]
            DSOpen = 4,
            /// <summary>
            /// The mask is 1|4|8|16|32 = 61; DSInit (2) is the one named state left out.
            /// </summary>
            [ColorSelect("Gray")]
            [FontColorSelect("Black", "Gray")]
            [PreState((int)(DSUninit | DSOpen | DSClose | DSPause | DSExcept))]
            [ResDescription("DSClose")]
            DSClose = 8,
            /// <summary>
            /// The mask is 4|16 = 20, listing only DSOpen and DSPause.
            /// </summary>
            [ColorSelect("Gold")]
            [FontColorSelect("Yellow", "White")]
            [PreState((int)(DSOpen | DSPause))]
            [ResDescription("DSPause")]
            DSPause = 16,
            /// <summary>
            /// No PreState, so CheckPreStateValid returns true for a move to DSExcept whatever the
            /// current state.
            /// </summary>
            [ColorSelect("Red")]
            [FontColorSelect("White", "Red")]
            [ResDescription("DSExcept")]
            DSExcept = 32,
        }

        /// <summary>
        /// 功能元素状态
        /// </summary>
        public enum ElementState
        {
            /// <summary>
            /// Values fall in bands of ten (1–6, 11, 21–23, 31–38, 41–48, 51–52, 61–62), so
            /// declaration order differs from numeric order, which is what the list helpers sort
            /// by.
            /// </summary>
            New = 1,
            MouseHover = 2,
            MouseInSide = 3,
            Selected = 4,
            Moving = 5,
            Editing = 6,
            Normal = 11,
            Measuring = 21,
            MeasureDoneOK = 22,
            MeasureDoneNG = 23,

            /// <summary>
            /// Each CanStretch value is exactly 10 above the Stretching value for the same edge or
            /// corner, for example CanStretchTop 43 and StretchingTop 33.
            /// </summary>
            CanStretchLeft = 41,
            CanStretchRight = 42,
            CanStretchTop = 43,
            CanStretchBottom = 44,
            CanStretchLeftUpperCorner = 45,
            CanStretchLeftLowerCorner = 46,
            CanStretchRightUpperCorner = 47,
            CanStretchRightLowerCorner = 48,

            StretchingLeft = 31,
            StretchingRight = 32,
            StretchingTop = 33,
            StretchingBottom = 34,
            StretchingLeftUpperCorner = 35,
            StretchingLeftLowerCorner = 36,
            StretchingRightUpperCorner = 37,
            StretchingRightLowerCorner = 38,

            // 画布(CanvasImage)按这些状态切换，本代码中没有元素产生它们
            Left = 51,
            Right = 52,
            SelectStart = 61,
            SelectEnd = 62,
        }

        /// <summary>
        /// 使能状态
        /// </summary>
        public enum EnableState
        {
            /// <summary>
            /// Enabled is 0, so an unset EnableState field reads as Enabled.
            /// </summary>
            [ResDescription("启用")]
            Enabled = 0,
            [ResDescription("禁用")]
            Disabled = 1,
        }

        /// <summary>
        /// 使能状态过滤器
        /// </summary>
        public enum EnableStateFilter
        {
            /// <summary>
            /// Enabled and Disabled carry the same numbers as in EnableState, so any filter value
            /// but All (-1) casts directly to an EnableState.
            /// </summary>
            [ResDescription("全部")]
            All = -1,
            [ResDescription("启用")]
            Enabled = 0,
            [ResDescription("禁用")]
            Disabled = 1,
        }

        /// <summary>
        /// GTS指令返回值
        /// </summary>
        public enum GTSRetCode
        {
            /// <summary>
            /// Codes mix positive and negative values. The list helpers order them by unsigned
            /// value, so GRCRunOK 0, GRCRunErr 1, GRCNotSupport 2 and GRCInvalidParam 7 come before
            /// GRCNotAck -7, GRCOpenErr -6 and GRCCommErr -1. A code with no member, such as 3,
            /// describes as "3".
            /// </summary>
            [ResDescription("指令执行成功")]
            GRCRunOK = 0,

            [ResDescription("指令执行错误")]
            GRCRunErr = 1,

            [ResDescription("icense不支持")]
            GRCNotSupport = 2,

            [ResDescription("指令参数错误")]
            GRCInvalidParam = 7,

            [ResDescription("主机和运动控制器通讯失败")]
            GRCCommErr = -1,

            [ResDescription("打开控制器失败")]
            GRCOpenErr = -6,

            [ResDescription("运动控制器没有响应")]
            GRCNotAck = -7,
        }

        /// <summary>
        /// IO预定义名称
        /// </summary>
        public enum IOPrestatement
        {
            [ResDescription("自定义")]
            Customized = 0,

            [ResDescription("指示灯-黄")]
            Light_Yellow = 1,

            [ResDescription("指示灯-绿")]
            Light_Green = 2,

            [ResDescription("指示灯-红")]
            Light_Red = 3,

            [ResDescription("蜂鸣器")]
            Beep = 4,

            [ResDescription("照明灯")]
            Light = 5,

            /// <summary>
            /// EmergencyStop is 99, set apart from the run 0 to 5.
            /// </summary>
            [ResDescription("急停")]
            EmergencyStop = 99,
        }

        /// <summary>
        /// IO输入输入方式
        /// </summary>
        public enum IOType
        {
            [ResDescription("INPUT")]
            INPUT = 0,
            [ResDescription("OUTPUT")]
            OUTPUT = 1,
        }

        /// <summary>
        /// IO输出值类型
        /// </summary>
        public enum IOValue
        {
            [ResDescription("关闭")]
            FALSE = 0,
            [ResDescription("开启")]
            TRUE = 1,
            [ResDescription("反转")]
            REVERSE = 2,
        }

        /// <summary>
        /// 日志级别
        /// </summary>
        public enum LogLevel
        {
            /// <summary>
            /// Error is 5 and Warning 6, so a threshold such as level &gt;= LogLevel.Warning keeps
            /// Warning and Exception but drops Error.
            /// </summary>
            [ResDescription("LogLevel_Assist")]
            [FontColorSelect("Blue", "Transparent")]
            Assist = 1,
            [ResDescription("LogLevel_Detail")]
            [FontColorSelect("White", "Gray")]
            Detail = 2,
            [ResDescription("LogLevel_Information")]
            [FontColorSelect("Dark", "Transparent")]
            Information = 3,
            [ResDescription("LogLevel_Action")]
            [FontColorSelect("DarkGreen", "Transparent")]
            Action = 4,
            [ResDescription("LogLevel_Error")]
            [FontColorSelect("Orange", "White")]
            Error = 5,
            [ResDescription("LogLevel_Warning")]
            [FontColorSelect("Red", "White")]
            Warning = 6,
            [ResDescription("LogLevel_Exception")]
            [FontColorSelect("White", "Red")]
            Exception = 7,
        }

        /// <summary>
        /// 日志类型
        /// </summary>
        public enum LogType
        {
            /// <summary>
            /// Bands of ten group the kinds: 1–3, 11–13, 21 and 31.
            /// </summary>
            [ResDescription("警告信息")]
            Exception_Warning = 1,
            [ResDescription("错误信息")]
            Exception_Error = 2,
            [ResDescription("致命信息")]
            Exception_Fatal = 3,
            [ResDescription("设备信息")]
            Info_Device = 11,
            [ResDescription("工序信息")]
            Info_Process = 12,
            [ResDescription("操作信息")]
            Info_Operation = 13,
            [ResDescription("用户操作信息")]
            User_Operation = 21,
            [ResDescription("测量结果")]
            MeasureResult = 31
        }

        /// <summary>
        /// 运动运动控制器运动模式
        /// GTS库定义
        /// </summary>
        public enum MotionMode
        {
            /// <summary>
            /// Listed by value the order becomes 1, 2, 3, 4, 8, 11, 12, 20, 21, 22. LineCoordinate
            /// and BufGear therefore appear before the Jog members, and Jog_Stop before both Jog
            /// directions.
            /// </summary>
            [ResDescription("绝对点位运动")]
            AbsoluteP2P = 1,
            [ResDescription("相对点位运动")]
            RelativeP2P = 2,
            [ResDescription("开始位置比较")]
            PositionCompare_Start = 3,
            [ResDescription("结束位置比较")]
            PositionCompare_End = 4,
            [ResDescription("回原点")]
            FindOri = 8,
            [ResDescription("正方向Jog")]
            Jog_Positive = 21,
            [ResDescription("负方向Jog")]
            Jog_Negative = 22,
            [ResDescription("Jog停止")]
            Jog_Stop = 20,

            [ResDescription("直线插补模式")]
            LineCoordinate = 11,
            [ResDescription("刀向更随功能")]
            BufGear = 12,
        }

        /// <summary>
        /// 附件鼠标状态
        /// </summary>
        public enum MouseState
        {
            /// <summary>
            /// These values do not line up with ElementState: Normal is 1 here but 11 there, and
            /// New is 21 here but 1 there. Convert between the two by name or an explicit mapping,
            /// not by casting.
            /// </summary>
            Normal = 1,

            HoverElement = 2,

            InSideElement = 3,

            MoveElement = 4,

            /// <summary>
            /// The stretching members follow the same edge order as ElementState's 31–38, offset by
            /// 20 (StretchingLeft 11 against 31).
            /// </summary>
            StretchingLeft = 11,

            StretchingRight = 12,

            StretchingTop = 13,

            StretchingBottom = 14,

            StretchingLeftUpperCorner = 15,

            StretchingLeftLowerCorner = 16,

            StretchingRightUpperCorner = 17,

            StretchingRightLowerCorner = 18,

            New = 21,

            Editing = 22,

            MovingAll = 31,

            SelectionZone = 41,

            SelectionZoneDoing = 42,

            // 画布(CanvasImage)在 ElementState.Left/Right 时进入的状态
            ElementResizingLeft = 51,

            ElementResizingRight = 52,
        }

        /// <summary>
        /// 机械手运动模式
        /// </summary>
        public enum MoveType
        {
            /// <summary>
            /// RightPose is 5 and LeftPose 6, so a value-ordered list shows RightPose first;
            /// CameraRelativeMove jumps to 12.
            /// </summary>
            [ResDescription("绝对运动")]
            AbsoluteMove = 1,

            [ResDescription("机器人坐标系相对运动")]
            RobotRelativeMove = 2,

            [ResDescription("相对某个基准点位的相对运动")]
            BasedPointRelativeMove = 3,

            [ResDescription("回原点")]
            Origin = 4,

            [ResDescription("左侧姿势")]
            LeftPose = 6,

            [ResDescription("右侧姿势")]
            RightPose = 5,

            [ResDescription("前侧姿势")]
            FrontPose = 7,

            [ResDescription("相机坐标系相对运动")]
            CameraRelativeMove = 12,
        }

        /// <summary>
        /// 网络类型
        /// </summary>
        public enum NetType
        {
            /// <summary>
            /// No explicit values: the members are 0, 1 and 2 in declaration order, so inserting
            /// one in the middle renumbers those after it.
            /// </summary>
            [ResDescription("Classification-分类")]
            Classification,
            [ResDescription("Segmentation-分割")]
            Segmentation,
            [ResDescription("Detection-目标检测")]
            Detection,
        }

        /// <summary>
        /// 测量结果
        /// </summary>
        public enum OutputResult
        {
            /// <summary>
            /// Starts at 1, so a default OutputResult of 0 is neither OK nor NG.
            /// </summary>
            [ResDescription("OK")]
            OK = 1,

            [ResDescription("NG")]
            NG = 2,
        }

        /// <summary>
        /// PLC变量类型
        /// </summary>
        public enum PLCItemType
        {
            [ResDescription("布尔类型")]
            Bool = 0,
            [ResDescription("整型")]
            Integer = 1,
            [ResDescription("字符串型")]
            String = 2,
        }

        /// <summary>
        /// PLC交互方式
        /// </summary>
        public enum PLCOpType
        {
            [ResDescription("读")]
            Read = 0,
            [ResDescription("写")]
            Write = 1,
        }

        /// <summary>
        /// 测量优先方向
        /// </summary>
        public enum PriorityDirection
        {
            /// <summary>
            /// No description attributes, so GetEnumDescription returns the names "X" and "Y".
            /// </summary>
            X = 0,
            Y = 1
        }

        /// <summary>
        /// 进程间通讯消息类型
        /// </summary>
        public enum PubSubCenterMessageType
        {
            [ResDescription("更新产品下拉")]
            UpdateProductionCodes = 0,
        }

        /// <summary>
        /// 测量结果
        /// </summary>
        public enum ResultState
        {
            /// <summary>
            /// TBD is 0, so it is the default. Listed by unsigned value the order is TBD 0, OK 1,
            /// NA -99, NG -1.
            /// </summary>
            [ColorSelect("Red")]
            [FontColorSelect("White", "Red")]
            [ResDescription("NG")]
            NG = -1,
            [ColorSelect("Yellow")]
            [FontColorSelect("Gray", "Transparent")]
            [ResDescription("TBD")]
            TBD = 0,
            [ColorSelect("Lime")]
            [FontColorSelect("Black", "Lime")]
            [ResDescription("OK")]
            OK = 1,
            [ColorSelect("Black")]
            [FontColorSelect("White", "Gray")]
            [ResDescription("NA")]
            NA = -99,
        }

        /// <summary>
        /// 返回值定义
        /// </summary>
        public enum ReturnValue
        {
            /// <summary>
            /// No attributes on these members, so each describes as its own name and has no
            /// colours.
            /// </summary>
            OKVALUE = 1,
            NGVALUE = -1,
            EXCEPTIONVALUE = -2,
            UNAUTHORIZATION = -10,

            IGNORE = -999,
        }

        /// <summary>
        /// 运行模式
        /// </summary>
        public enum RunMode
        {
            [ResDescription("设置模式")]
            SetMode = 0,
            [ResDescription("运行模式")]
            RunMode = 1
        }

        /// <summary>
        /// Members carry ColorSelect but no FontColorSelect, so GetEnumSelectedFontColor returns an
        /// empty array for every RunState.
        /// </summary>
        public enum RunState
        {
            [ColorSelect("Gold")]
            [ResDescription("空闲")]
            Idle = 1,
            [ColorSelect("Lime")]
            [ResDescription("运行中")]
            Running = 2,
            [ColorSelect("Gray")]
            [ResDescription("停止")]
            Stop = 3,
            [ColorSelect("Orange")]
            [ResDescription("复位中")]
            Resetting = 4,
            [ColorSelect("Red")]
            [ResDescription("宕机")]
            Down = 99,
        }

        /// <summary>
        /// Steps of ten leave room between menus; Help sits at 99, so it sorts last.
        /// </summary>
        public enum TopMenu
        {
            [ResDescription("文件管理")]
            File = 10,
            [ResDescription("生产状态")]
            Status = 20,
            [ResDescription("设备管理")]
            Device = 30,
            [ResDescription("系统信息")]
            SystemInfo = 40,
            [ResDescription("数据统计")]
            DataStatistic = 50,
            [ResDescription("帮助")]
            Help = 99,
        }

        /// <summary>
        /// Builds the full type name by concatenation and reflects over it; a nested type's
        /// reflection name uses '+' after its declaring type. For example, enumName "LogLevel" with
        /// the default prefix gives "Common.Helper.EnumHelper+LogLevel".
        /// </summary>
        public static List<object> GetEnumListByName(string enumName, string typeNamePrefix = "Common.Helper.EnumHelper+")
        {
            List<object> list = new List<object>();
            string fullTypeName = typeNamePrefix + enumName;
            // Assembly.GetType searches only the assembly that holds EnumHelper and returns null
            // for a name it does not find, after which GetEnumNames throws NullReferenceException.
            Type t = typeof(EnumHelper).Assembly.GetType(fullTypeName);
            t.GetEnumNames().ToList().ForEach(e =>
            {
                // Parsing the name gives the boxed member, and Convert.ToInt32 turns it into its
                // number; for example, LogLevel "Warning" gives 6.
                int v = Convert.ToInt32(Enum.Parse(t, e));
                string d = GetEnumDescription((Enum)Enum.Parse(t, e));
                EnumListItem<int, string, string> info = new EnumListItem<int, string, string>(v, d, e);
                list.Add(info);
            });
            return list;
        }

        /// <summary>
        /// Builds the same list as GetEnumListByName, for a type the caller already holds; a
        /// non-enum type makes GetEnumNames throw ArgumentException.
        /// </summary>
        public static List<object> GetEnumListByType(Type enumType)
        {
            List<object> list = new List<object>();
            // GetEnumNames sorts by unsigned binary value, so negative members follow the positive
            // ones: DeviceState lists DSUninit through DSExcept and then TBD (-1) last.
            enumType.GetEnumNames().ToList().ForEach(e =>
            {
                int v = Convert.ToInt32(Enum.Parse(enumType, e));
                string d = GetEnumDescription((Enum)Enum.Parse(enumType, e));
                EnumListItem<int, string, string> info = new EnumListItem<int, string, string>(v, d, e);
                list.Add(info);
            });
            return list;
        }

        /// <summary>
        /// 获取枚举描述
        /// </summary>
        /// <param name="enumObj"></param>
        /// <returns></returns>
        public static string GetEnumDescription(this Enum enumObj)
        {
            // Extension method, usable as value.GetEnumDescription(); the member's field is found
            // by its ToString name.
            Type type = enumObj.GetType(); //获取类型                
            FieldInfo fieldInfo = type.GetField(enumObj.ToString());
            // No field matches a combined flags value or a number with no member.
            // DeviceAttributeType Device|InitialConfig prints "Device, InitialConfig" and
            // (DeviceState)3 prints "3", so that text itself is returned.
            if (fieldInfo == null)
            {
                return enumObj.ToString();
            }
            // GetCustomAttribute<DescriptionAttribute> also matches attributes derived from
            // DescriptionAttribute; a member with neither, such as ReturnValue.OKVALUE, returns
            // "OKVALUE".
            DescriptionAttribute attribute = fieldInfo.GetCustomAttribute<DescriptionAttribute>();
            if (attribute == null) return enumObj.ToString();
            else return attribute.Description;
        }

        /// <summary>
        /// 获取枚举选中背景色
        /// </summary>
        /// <param name="enumObj"></param>
        /// <returns></returns>
        public static Color GetEnumSelectedColor(this Enum enumObj)
        {
            Type type = enumObj.GetType(); //获取类型                
            FieldInfo fieldInfo = type.GetField(enumObj.ToString());
            // The value must be a single named member so that GetField finds its field.
            ColorSelectAttribute attribute = fieldInfo.GetCustomAttribute<ColorSelectAttribute>();
            if (attribute != null)
            {
                // Color.FromName turns the stored name into a Color; for example,
                // DeviceState.DSOpen's "Lime" becomes the known color Lime.
                return Color.FromName(attribute.SelectedColor);
            }
            // Members without ColorSelect, such as DeviceState.TBD or any LogLevel, get
            // Transparent.
            return Color.Transparent;
        }

        /// <summary>
        /// 获取枚举选中字体颜色
        /// </summary>
        /// <param name="enumObj"></param>
        /// <returns></returns>
        public static Color[] GetEnumSelectedFontColor(this Enum enumObj)
        {
            Type type = enumObj.GetType(); //获取类型                
            FieldInfo fieldInfo = type.GetField(enumObj.ToString());
            FontColorSelectAttribute attribute = fieldInfo.GetCustomAttribute<FontColorSelectAttribute>();
            if (attribute != null)
            {
                // Both colours come back together in one array, FontColor first and BackColor
                // second.
                return new Color[] { Color.FromName(attribute.FontColor), Color.FromName(attribute.BackColor) };
            }
            // Empty rather than null, so callers check Length before indexing; every RunState and
            // ReturnValue member lands here.
            return new Color[] { };
        }

        /// <summary>
        /// Returns the raw stored name instead of a Color, with "Transparent" as the fallback to
        /// match GetEnumSelectedColor.
        /// </summary>
        public static string GetEnumSelectedColorString(this Enum enumObj)
        {
            Type type = enumObj.GetType(); //获取类型                
            FieldInfo fieldInfo = type.GetField(enumObj.ToString());
            ColorSelectAttribute attribute = fieldInfo.GetCustomAttribute<ColorSelectAttribute>();
            if (attribute != null)
            {
                return attribute.SelectedColor;
            }
            return "Transparent";
        }

        /// <summary>
        /// Called on the state to move to, with the current state as an int. For example,
        /// DeviceState.DSOpen.CheckPreStateValid((int)DeviceState.DSPause) hands 16 to the
        /// attribute built from mask 22.
        /// </summary>
        public static bool CheckPreStateValid(this Enum stateToBe, int currentState)
        {
            Type type = stateToBe.GetType(); //获取类型                
            FieldInfo fieldInfo = type.GetField(stateToBe.ToString());
            PreStateAttribute attribute = fieldInfo.GetCustomAttribute<PreStateAttribute>();
            if (attribute != null)
            {
                return attribute.CheckPreStateValid(currentState);
            }
            // A target without PreState, such as DSUninit, DSExcept, TBD or any member of another
            // enum, accepts every current state.
            return true;
        }
    }
}
