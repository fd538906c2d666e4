/*
 * Models measurement specs with a nominal value and asymmetric tolerances, plus helpers that
 * present them in property grids and CSV logs. SpecSimple holds the settings, the measured value
 * and a nullable pass flag, and formats them. Spec overrides the value setter, so writing a
 * reading applies an optional single-entry compensation and sets the pass flag. PointSpec does the
 * same for a 2D point against a maximum distance. The selector and the two converters resolve the
 * process configuration from the global container and, when it collects specs, list them or look
 * them up by code or Id.
 */
using Autofac;
using Calnoren.Common.Helper;
using Calnoren.Common.Interface;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using static System.Net.Mime.MediaTypeNames;

namespace Calnoren.Common.Model
{
    /// <summary>
    /// Holds the settings and a reading but judges nothing: ActualValue here is a plain property,
    /// and MeasureResult keeps whatever a caller or subclass writes.
    /// </summary>
    public class SpecSimple : ISpec, ICSVOutput, IComplexDisplay
    {
        #region 实现ISepc接口
        [Browsable(false)]
        public string Id { get; set; } = Guid.NewGuid().ToString();

        [ResCategory("CommonSetting")]
        [ResDescription("SpecCode")]
        [ResDisplayName("SpecCode")]
        public virtual string Code { get; set; } = "";

        [ResCategory("CommonSetting")]
        [ResDescription("EnableStatusDesc")]
        [ResDisplayName("EnableStatus")]
        public bool IsEnabled   { get; set; }

        [ResCategory("StandardSetting")]
        [ResDescription("StandardValueDesc")]
        [ResDisplayName("StandardValue")]
        public double StandardValue { get; set; }

        [ResCategory("StandardSetting")]
        [ResDescription("TolPositiveDesc")]
        [ResDisplayName("TolPositive")]
        public double Tolrenance_Positive { get; set; }

        [ResCategory("StandardSetting")]
        [ResDescription("TolNegativeDesc")]
        [ResDisplayName("TolNegative")]
        public double Tolrenance_Negative { get; set; }

        [ResCategory("CompensationSetting")]
        [ResDescription("EnableCompensationDesc")]
        [ResDisplayName("EnableCompensation")]
        public bool IsEnableCompensation { get; set; } = false;

        [ResCategory("CompensationSetting")]
        [ResDescription("CompensationValueDesc")]
        [ResDisplayName("CompensationValue")]
        [TypeConverter(typeof(SimpleCollectionConvert<double>))]
        [Editor(typeof(SimpleCollectionEditor<double>), typeof(System.Drawing.Design.UITypeEditor))]
        public List<double> CompensationValue { get; set; }

        [ResCategory("DataSourceSetting")]
        [ResDescription("DataOutputIndexDesc")]
        [ResDisplayName("DataOutputIndex")]
        public int OutputIndex { get; set; } 



        [Browsable(false)]
        public bool? MeasureResult { get; set; }

        [Browsable(false)]
        public string Source { get; set; }
        [Browsable(false)]
        public virtual double? ActualValue { get; set; }

        /// <summary>
        /// Builds a T and copies the settings onto it, but not Id or MeasureResult. For a Spec
        /// target, the pass flag is recomputed from the already copied tolerances when the value is
        /// written.
        /// </summary>
        public virtual ISpec Copy<T>(bool isWithActualValue = false) where T : ISpec, new()
        {
            T newspec = new T();
            newspec.Code = this.Code;
            newspec.IsEnabled = this.IsEnabled;
            newspec.Source = this.Source;
            newspec.StandardValue = this.StandardValue;
            newspec.Tolrenance_Positive = this.Tolrenance_Positive;
            newspec.Tolrenance_Negative = this.Tolrenance_Negative;
            newspec.IsEnableCompensation = this.IsEnableCompensation;
            // Assigns the same list object, so editing one spec's compensation list also changes
            // the copy's list.
            newspec.CompensationValue = this.CompensationValue;
            newspec.OutputIndex = this.OutputIndex;
            // Compensation is switched off while the value is assigned, so a setter such as Spec's
            // does not apply it again to an already compensated value.
            if (isWithActualValue)
            {
                newspec.IsEnableCompensation = false;
                newspec.ActualValue = this.ActualValue;
                newspec.IsEnableCompensation = this.IsEnableCompensation;
            }

            return newspec;
        }
        /// <summary>
        /// Always produces a SpecSimple whatever the runtime type, so a reading copied here is
        /// stored as given and MeasureResult stays null; Spec overrides this.
        /// </summary>
        public virtual ISpec Copy(bool isWithActualValue = false)
        {
            var newspec = new SpecSimple();
            newspec.Code = this.Code;
            newspec.IsEnabled = this.IsEnabled;
            newspec.Source = this.Source;
            newspec.StandardValue = this.StandardValue;
            newspec.Tolrenance_Positive = this.Tolrenance_Positive;
            newspec.Tolrenance_Negative = this.Tolrenance_Negative;
            newspec.IsEnableCompensation = this.IsEnableCompensation;
            newspec.CompensationValue = this.CompensationValue;
            newspec.OutputIndex = this.OutputIndex;
            if (isWithActualValue)
            {
                newspec.ActualValue = this.ActualValue;

            }

            return newspec;
        }

        #endregion

        #region 辅助方法

        /// <summary>
        /// 获取用于CSV数据记录的表头字符串
        /// </summary>
        /// <returns></returns>
        public virtual string GetCSVHead()
        {
            // For Code "L1", standard 10 and tolerances 0.05 and 0.02, this gives
            // "L1:10.000/+0.050/-0.020".
            return $"{this.Code}:{this.StandardValue.ToString("f3")}/+{this.Tolrenance_Positive.ToString("f3")}/-{this.Tolrenance_Negative.ToString("f3")}";
        }
        /// <summary>
        /// 提取用于CSV数据记录的数据字段
        /// </summary>
        /// <returns></returns>
        public virtual string GetCSVData()
        {
            // Readings not yet taken print as NA; values use three decimals, like the header.
            return (this.ActualValue == null) ? "NA" : this.ActualValue.Value.ToString("f3");
        }


        /// <summary>
        /// 获取用于显示的文本
        /// </summary>
        /// <returns></returns>
        public virtual string GetDisplayText() { return $"{(IsEnabled ? "" : "禁用  ")}{this.Code}:{this.StandardValue.ToString("f3")}/+{this.Tolrenance_Positive.ToString("f3")}/-{this.Tolrenance_Negative.ToString("f3")}"; }

        /// <summary>
        /// Defaults to four decimals, one more than the CSV and header text; precision 2 turns
        /// 1.23456 into "1.23".
        /// </summary>
        public string GetMeasureValueStr(int precision = 4)
        {
            return (ActualValue == null) ? "NA" : $"{ActualValue.Value.ToString($"f{precision}")}";
        }

        public string GetMeasureResultStr()
        {
            // Maps the three states of the nullable flag: null to NA, true to OK and false to NG.
            return (MeasureResult == null) ? "NA" : (MeasureResult.Value ? "OK" : "NG");
        }

        /// <summary>
        /// 序列化为string
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return GetDisplayText();
        }
        #endregion
    }
    /// <summary>
    /// Judges each reading as it is written, instead of leaving MeasureResult to callers.
    /// </summary>
    public class Spec : SpecSimple
    {
        /// <summary>
        /// 可以通过 actualvalue 判断该项是否已经测量
        /// 如果actualvalue为null且MeasureResult不为null，该项已测量但未获得测量值
        /// 如果actualvalue为null且MeasureResult为null，则该项未执行测量
        /// 重载了actual value的set方法，用于在写入actual value时自动配置MeasureResult
        /// 但只能保证在调用后测量值在规定范围内，那么MeasureResult就在规定范围，
        /// 结论只能用做参考,enable状态和OK不等价
        /// </summary>
        [Browsable(false)]
        public override double? ActualValue
        {
            get { return actualValue; }
            // Compensation is added before judging, and the compensated value is what is stored
            // and later read back. Example: standard 10, tolerances +0.05/-0.02, compensation
            // [0.01]; writing 10.045 gives 10.055, which is above the upper bound of 10.05, so the
            // result is false and 10.055 is stored.
            set
            {
                if (value != null)
                {

                    double val = (double)value;

                    // A list of any other length, a null list or disabled compensation leaves the
                    // reading as written.
                    if (IsEnableCompensation && CompensationValue != null && CompensationValue.Count == 1)
                    {
                        val += CompensationValue[0];
                    }
                    // Both bounds are inclusive: with standard 10, -0.02 and +0.05, exactly 9.98
                    // and 10.05 both pass.
                    if ((val >= StandardValue - this.Tolrenance_Negative) && (val <= StandardValue + this.Tolrenance_Positive))
                    {
                        //判定为合格
                        this.MeasureResult = true;
                    }
                    else
                    {
                        this.MeasureResult = false;
                    }
                    actualValue = val;
                }
                else
                {
                    // Writing null also clears the result, returning the spec to the not-measured
                    // state.
                    actualValue = null;
                    MeasureResult = null;
                }

            }
        }
        /// <summary>
        /// Protected so that Copy can set the stored reading without passing it through the setter
        /// again.
        /// </summary>
        protected double? actualValue = null;

        /// <summary>
        /// The copy takes the stored value and result directly, so the setter above does not add
        /// compensation a second time to the already compensated value.
        /// </summary>
        public override ISpec Copy(bool isWithActualValue = false)
        {
            var newspec = new Spec();
            newspec.Code = this.Code;
            newspec.IsEnabled = this.IsEnabled;
            newspec.Source = this.Source;
            newspec.StandardValue = this.StandardValue;
            newspec.Tolrenance_Positive = this.Tolrenance_Positive;
            newspec.Tolrenance_Negative = this.Tolrenance_Negative;
            newspec.IsEnableCompensation = this.IsEnableCompensation;
            newspec.CompensationValue = this.CompensationValue;
            newspec.OutputIndex = this.OutputIndex;
            if (isWithActualValue)
            {
                newspec.actualValue = this.actualValue;
                newspec.MeasureResult = this.MeasureResult;

            }
            return newspec;
        }
    }

    /// <summary>
    /// 2D 坐标点位 位置公差校验
    /// </summary>
    public class PointSpec : IComplexDisplay
    {
        //X Y 坐标的显示，PointSpec 以实体对象X Y呈现
        [ResCategory("点位标准设置"), ResDescription("标准点位"), ResDisplayName("标准点位")]
        [TypeConverter(typeof(ComplexObjectConvert))]
        [Editor(typeof(PropertyObjectEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public CustomizedPoint StandardPoint { get; set; } = new CustomizedPoint();
        /// <summary>
        /// These attributes stand before the doc comment but still apply to MaxOffset.
        /// </summary>
        [ResCategory("点位标准设置"), ResDescription("允许偏移距离"), ResDisplayName("允许偏移")]

        /// <summary>
        /// 允许偏移的最大值
        /// </summary>
        public float MaxOffset { get; set; }

        [Browsable(false)]
        public CustomizedPoint ActualPoint
        {
            get { return actualPoint; }
            // Sets MeasureResult from the straight-line distance to StandardPoint, with the limit
            // inclusive. Example: standard (0,0) and actual (3,4) give an offset of 5, which
            // passes when MaxOffset is 5. Writing null stores null but leaves the previous
            // MeasureResult as it was.
            set {
                if (value != null)
                {
                    double offset = Math.Sqrt(Math.Pow(value.X - this.StandardPoint.X, 2) + Math.Pow(value.Y - this.StandardPoint.Y, 2));
                    MeasureResult = offset <= MaxOffset;
                }
                actualPoint = value;             
            }
        }
        private CustomizedPoint actualPoint=null;

        [ResCategory("点位标准设置"), ResDescription("是否启用偏移限制设置"), ResDisplayName("启用状态")]
        public bool IsEnableOffsetLimit { get; set; } = false;
        [Browsable(false)]
        public bool MeasureResult { get; set; } = false;

        public string GetDisplayText()
        {
            // Shows the standard point and the limit, for example "(1;2)  Offset:0.5".
            return "(" + this.StandardPoint.X + ";" + this.StandardPoint.Y + ")  Offset:" + this.MaxOffset;
        }
    }

    /// <summary>
    /// Stores only a code; the spec itself is looked up each time its text is displayed.
    /// </summary>
    public class SpecSelector : IComplexDisplay
    {
        [ResCategory("SPEC选择"), ResDisplayName("选择SPEC"), ResDescription("从预设置的SPEC中选择需要执行的项目")]
        [TypeConverter(typeof(SpecCodeSelectorConverter))]
        public string SpecCode { get; set; }


        public string GetDisplayText()
        {
            string noSpec = "未指定";
            // Each call opens its own lifetime scope on the global container and disposes of it on
            // return, so the configuration is resolved on every call.
            using (var scope = GlobalVar.Container.BeginLifetimeScope())
            {
                var config = scope.Resolve<IProcessConfig>();
                if (config is ISpecCollector specCollector)
                {
                    // If several specs share the code, the first in list order wins; a null
                    // SpecCode matches only specs whose Code is null.
                    ISpec? spec = specCollector.GetSpecList().FirstOrDefault(u => u.Code == SpecCode);
                    if (spec!=null)
                        return ((spec as IComplexDisplay)!).GetDisplayText();
                }
                // Also returned when the configuration does not collect specs.
                return noSpec;
            }
        }

    }

    public class SpecIdSelectorConverter : ComboBoxItemTypeConvert
    {
        /// <summary>
        /// Maps each spec Id to its Code, plus an empty-key entry for no selection; specs with
        /// blank or whitespace codes are left out, and a repeated Id keeps the last spec's code.
        /// </summary>
        public override Dictionary<string, string> GetConvertDict(ITypeDescriptorContext? context)
        {
            Dictionary<string, string> dict = new Dictionary<string, string>();
            dict[""] = "未指定";
            using (var scope = GlobalVar.Container.BeginLifetimeScope())
            {
                var config = scope.Resolve<IProcessConfig>();
                if (config is ISpecCollector specCollector)
                {
                    specCollector.GetSpecList().ForEach(s =>
                    {
                        if (!string.IsNullOrWhiteSpace(s.Code))
                            dict[s.Id] = s.Code;
                    });

                }
            }
            return dict;
        }
    }
    public class SpecCodeSelectorConverter : ComboBoxItemTypeConvert
    {
        /// <summary>
        /// Builds the same list keyed by Code instead of Id, so specs that share a code collapse
        /// into one entry.
        /// </summary>
        public override Dictionary<string, string> GetConvertDict(ITypeDescriptorContext? context)
        {
            Dictionary<string, string> dict = new Dictionary<string, string>();
            dict[""] = "未指定";
            using (var scope = GlobalVar.Container.BeginLifetimeScope())
            {
                var config = scope.Resolve<IProcessConfig>();
                if (config is ISpecCollector specCollector)
                {
                    specCollector.GetSpecList().ForEach(s =>
                    {
                        if (!string.IsNullOrWhiteSpace(s.Code))
                            dict[s.Code] = s.Code;
                    });

                }
            }
            return dict;
        }
    }
}
