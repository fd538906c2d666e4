using Calnoren.Common.Base;
using Calnoren.Common.Helper;
using static Calnoren.Common.Helper.EnumHelper;

namespace Calnoren.Common.Model
{
    /// <summary>
    /// 运动轴响应状态
    /// </summary>
    public class AxisMovingStatus : IComplexDisplay
    {
        /// <summary>
        /// 轴索引
        /// </summary>
        public int AxisIndex { get; set; }

        /// <summary>
        /// 轴名称，仅用于显示
        /// </summary>
        public string AxisName { get; set; }

        /// <summary>
        /// 规划位置
        /// </summary>
        public int PrfPosition { get; set; }

        /// <summary>
        /// 编码器位置
        /// </summary>
        public int EncPosition { get; set; }

        /// <summary>
        /// 规划速度
        /// </summary>
        public double PrfVelocity { get; set; }

        /// <summary>
        /// 正限位on
        /// </summary>
        public bool IsLimit_Positive_On { get; set; } = false;

        /// <summary>
        /// 负限位on
        /// </summary>
        public bool IsLimit_Negative_On { get; set; } = false;

        /// <summary>
        /// ALARM报警
        /// </summary>
        public bool IsAlarmRaised { get; set; } = false;

        /// <summary>
        /// 运动中
        /// </summary>
        public bool IsMoving { get; set; } = false;

        /// <summary>
        /// 原点信号on
        /// </summary>
        public bool Is_Origin_On { get; set; } = false;

        /// <summary>
        /// 伺服开启
        /// </summary>
        public bool Is_Servo_On { get; set; } = false;

        /// <summary>
        /// 轴状态
        /// </summary>
        public int AxisStatus { get; set; }
        
        /// <summary>
        /// Shows the encoder position, not the planned position, and prints AxisStatus as a raw
        /// integer.
        /// </summary>
        public string GetDisplayText()
        {
            // With AxisIndex 1, AxisName "X", AxisStatus 0 and EncPosition 500 this gives
            // "轴1:X-当前状态：0-当前位置：500".
            return $"轴{AxisIndex}:{AxisName}-当前状态：{AxisStatus}-当前位置：{EncPosition}";
        }
    }
}
