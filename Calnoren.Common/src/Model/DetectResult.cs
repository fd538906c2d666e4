/*
 * Collects what one inspection of an image produces: identifiers, the network results, image file
 * names, specs, and flags for the pre-treatment, network and after-treatment stages. Network
 * results are added under a lock and read through NetResults, which hides abandoned ones.
 * SetResult folds the specs, stage flags and surviving defects into ResultState and
 * NetDetectResult. CloneWithoutImage gives a copy that carries the results and specs but a fresh
 * image file set.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Newtonsoft.Json;
using Calnoren.Common.Interface;
using Calnoren.Common.Helper;

namespace Calnoren.Common.Model
{
    public class DetectResult
    {
        /// <summary>
        /// 当前检测结果的唯一Id
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// 图片在本次检测中的索引
        /// </summary>
        public int ImageIndex { get; set; }
        /// <summary>
        /// 当前检测产品的ID
        /// </summary>
        public string PID { get; set; }
        /// <summary>
        /// 当前检测产品的条码号
        /// </summary>
        public string Barcode { get; set; }
        /// <summary>
        /// 当前检测所使用检测方案的名称
        /// </summary>
        public string DetectionName { get; set; }

        /// <summary>
        /// Serializes concurrent AddNetResult calls so that two adders do not corrupt the list.
        /// </summary>
        private object _resultListLock=new object();
        /// <summary>
        /// 所有的网络检测结果，包含未输出的结果
        /// </summary>
        [JsonIgnore]
        public List<NetResult> AllNetResults { get; set; } = new List<NetResult>();

        /// <summary>
        /// 网络检测结果，只包含已输出的结果
        /// </summary>
        [JsonIgnore]
        public IEnumerable<NetResult> NetResults => AllNetResults.Where(u => u.IsAbandoned == false);
        /// <summary>
        /// 检测完成的标识时间
        /// 等同于图片显示的时间
        /// </summary>
        public DateTime EndTime { get; set; }

        public void AddNetResult(NetResult result)
        {
            lock (_resultListLock)
            {
                AllNetResults.Add(result);
            }
        }
        public void ActionForAllNetResults(Action<NetResult> action)
        {
            // Visits every result, abandoned ones included. A null action is skipped for each
            // element by the null-conditional call.
            AllNetResults.ForEach(u =>
            {
                action?.Invoke(u);
            });
        }

        #region 图片文件部分
        public ImageFileSet ImageFiles { get; set; } = new ImageFileSet();
        #endregion
        #region 规格判断部分
        /// <summary>
        /// 当前检测的所有规格数据
        /// </summary>
        public List<ISpec> Specs { get; set; } = new List<ISpec>();
        /// <summary>
        /// 检测结果
        /// </summary>
        public EnumHelper.ResultState ResultState { get; set; } = EnumHelper.ResultState.TBD;
        /// <summary>
        /// 当前检测的规格数据是否合格（机器能力与检出能力）
        /// </summary>
        public bool IsSpecsOK { get; set; } = false;
        #endregion
        #region 流程操作状态部分
        /// <summary>
        /// true:前处理已完成或没有前处理
        /// false:其他
        /// </summary>
        public bool IsPreTreatDone { get; set; } = true;
        /// <summary>
        /// true:检测后处理已完成或没有后处理
        /// false:其他
        /// </summary>
        public bool IsAfterTreatDone { get; set; } = true;
        /// <summary>
        /// true:检测已完成
        /// false:其他
        /// </summary>
        public bool IsNetCheckDone { get; set; } = true;
        /// <summary>
        /// 网络检测的结果
        /// </summary>
        public EnumHelper.ResultState NetDetectResult { get; set; } = EnumHelper.ResultState.TBD;

        /// <summary>
        /// 初始化网络检测流程的操作标识
        /// </summary>
        /// <param name="isDone">true:表示流程已完成
        /// false:表示流程未完成
        /// </param>
        public void InitialOperationFlag(bool isDone)
        {
            // Chained assignment gives all three stage flags the same value. After passing false,
            // SetResult reports TBD until each flag is set true again, unless a failing spec has
            // already made the result NG.
            IsPreTreatDone =
                IsNetCheckDone =
                IsAfterTreatDone = isDone;
        }
        #endregion

        /// <summary>
        /// 计算检测的最终结果
        /// 需保证已完成所有网络检测
        /// </summary>
        public void SetResult()
        {
            #region 检测规格OK判断
            // The spec check comes first and overrides everything: one spec whose MeasureResult is
            // not true makes the result NG even while stages are unfinished. An empty Specs list
            // passes.
            if (Specs.Any(u => u.MeasureResult != true))
            {
                ResultState = EnumHelper.ResultState.NG;
                IsSpecsOK = false;
                return;
            }
            IsSpecsOK = true;
            #endregion
            #region 一般检测与后处理处理
            // Any unfinished stage leaves the result TBD and keeps the previous NetDetectResult.
            if (!IsPreTreatDone || !IsNetCheckDone || !IsAfterTreatDone)
            {
                ResultState = EnumHelper.ResultState.TBD;
                return;
            }
            #endregion

            if (NetResults.Count() > 0)
            {
                // Refreshes CurResult on every network result, abandoned ones too, before
                // gathering defects. Only defects that are not abandoned, taken from results that
                // are not abandoned, count.
                AllNetResults.ForEach(u => u.SetResult());
                var defects = NetResults.SelectMany(u => u.DetectDetails.Where(a => !a.IsAbandoned));
                if (defects.Count() > 0)
                {
                    // Groups by FinalResult, orders the groups by key and takes the first. The
                    // state with the lowest enum value among the defects wins, and both
                    // ResultState and NetDetectResult receive it.
                    ResultState = NetDetectResult = defects.GroupBy(u => u.FinalResult).OrderBy(u => u.Key).First().First().FinalResult;
                    return;
                }
            }
            // Reached when no active network result has an active defect. All stage flags are true
            // here, so the result becomes OK.
            NetDetectResult = EnumHelper.ResultState.OK;
            if (IsPreTreatDone && IsNetCheckDone && IsAfterTreatDone)
            {
                ResultState = EnumHelper.ResultState.OK;
                return;
            }
        }

        /// <summary>
        /// ImageFiles and ImageIndex are not copied. The clone gets a new empty ImageFileSet and
        /// index 0.
        /// </summary>
        public DetectResult CloneWithoutImage()
        {
            DetectResult clone = new DetectResult();
            clone.Id = Id;
            clone.DetectionName = DetectionName;
            clone.PID = PID;
            clone.Barcode = Barcode;
            if (AllNetResults.Count > 0)
            {
                // ToList snapshots the list before each result is cloned through its own
                // CloneWithoutImage. With no results the clone keeps its new empty list.
                clone.AllNetResults = AllNetResults.ToList().ConvertAll(u => u.CloneWithoutImage());
            }
            clone.ResultState = ResultState;
            clone.IsAfterTreatDone = IsAfterTreatDone;
            clone.IsNetCheckDone = IsNetCheckDone;
            clone.IsPreTreatDone = IsPreTreatDone;
            clone.IsSpecsOK = IsSpecsOK;
            clone.NetDetectResult = NetDetectResult;
            clone.EndTime = EndTime;
            if (Specs.Count > 0)
            {
                clone.Specs = Specs.ConvertAll(u => u.Copy(false));
            }
            return clone;
        }
    }
}
