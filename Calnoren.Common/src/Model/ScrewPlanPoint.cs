/*
 * A measuring or reference point for height checks. It derives a corrected Z from a raw reading,
 * judges a height against a threshold, and formats both for CSV. The results are computed inside
 * setters, so the settings those setters read must be assigned first. The measured values and the
 * pass flag are excluded from JSON.
 */
using Calnoren.Common.Helper;
using System.ComponentModel;

namespace Calnoren.Common.Model
{
    /// <summary>
    /// XYZ高度检测中的点
    /// </summary>
    public class ScrewPlanPoint : CustomizedPoint
    {
        /// <summary>
        /// 经过基础Z轴校正以后的z轴坐标
        /// </summary>
        [ResCategory("坐标设置")]
        [ResDescription("基准校正后的Z坐标")]

        [Browsable(false)]
        [Newtonsoft.Json.JsonIgnore]

        public float Z { get; set; }

        /// <summary>
        /// 点位的索引
        /// </summary>

        [ResCategory("点位设置")]
        [ResDescription("点位索引，用于区分位移传感器的数据来源")]

        public int Index { get; set; }
        /// <summary>
        /// 用于区分基础点位和测量点位。值为true则是基础点位，即不需要检测的点，只用来采集数据
        /// </summary>

        [ResCategory("点位设置")]
        [ResDescription("是否是基准点位，true：是基准点位；false：是测量点位")]

        public bool IsBasePoint { get; set; }

        #region 高度差

        private float? flatness = null;


        /// <summary>
        /// 进行Z坐标修正
        /// </summary>
        [ResCategory("平面度")]
        [ResDescription("Z坐标基准")]
        public float Z_Correction { get; set; }

        [ResCategory("标准设置")]
        [ResDescription("高度阈值。大于该值认为高度超标")]

        public float HeightThreshold { get; set; } = 17000;

        [ResCategory("平面度")]
        [ResDescription("平面度/高度值")]

        [Browsable(false)]
        [Newtonsoft.Json.JsonIgnore]

        public float? Flatness
        {
            // IsOK is judged only when a value is set on a measuring point. With the default
            // threshold of 17000, 16999.5 passes and 17001 fails. A null value, or a base point,
            // leaves IsOK as it was. HeightThreshold and IsBasePoint must be set before this.
            get => flatness; set
            {
                flatness = value;
                if (flatness.HasValue && !IsBasePoint)
                {
                    IsOK = flatness.Value <= HeightThreshold;//统计点位是否合格
                }
            }
        }


        private float z_original = 0;

        /// <summary>
        /// 从PLC直接获取的Z轴坐标，而不是经过转换后的
        /// </summary>
        [ResCategory("坐标设置")]
        [ResDescription("获取的原始Z坐标")]

        [Browsable(false)]
        [Newtonsoft.Json.JsonIgnore]

        public float Z_Original
        {
            get => z_original; set
            {
                z_original = value;
                // Z uses the correction in effect at this moment. Changing Z_Correction later does
                // not update Z until Z_Original is set again. A raw reading of 120.5 with a
                // correction of 20 gives Z 100.5.
                Z = z_original - Z_Correction;
            }
        }
        #endregion

        #region CSV输出

        [Browsable(false)]
        [Newtonsoft.Json.JsonIgnore]

        public bool IsOK { get; set; } = true;//高度检测是否合格

        /// <summary>
        /// 获取CSV文件的记录数据
        /// </summary>
        /// <returns></returns>
        public override string GetCSVData()
        {
            // Column order matches GetCSVHead. A null Flatness is written as 0.00, and base points
            // report NA regardless of IsOK.
            return $"{(IsBasePoint ? "NA" : IsOK ? "OK" : "IsFloating")},{Flatness.GetValueOrDefault().ToString("f2")},{Z.ToString("f2")},{Z_Original.ToString("f2")},{Z_Correction.ToString("f2")}";
        }
        public override string GetCSVHead()
        {
            string prefix = "Screw";
            if (IsBasePoint)
            {
                prefix = "Base";
            }

            // Index and the Screw/Base prefix make column names unique per point, e.g. measuring
            // point 3 gives Screw3IsFloating,Screw3Height,Screw3Calib_Height and so on.
            return $"{prefix}{Index}IsFloating,{prefix}{Index}Height,{prefix}{Index}Calib_Height,{prefix}{Index}Measurement,{prefix}{Index}Calibration";
        }
        #endregion
    }
}
