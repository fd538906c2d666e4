/*
 * Holds one network's output for an image: its defects, a result state derived from them, an
 * abandon flag, and an event that tells a waiting thread the result has been saved. SetResult
 * computes CurResult from the defects that are not abandoned. CloneWithoutImage copies the record
 * with deep copies of its defects.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading;
using Newtonsoft.Json;
using Calnoren.Common.Helper;

namespace Calnoren.Common.Model
{
    /// <summary>
    /// 单次网络检测结果
    /// </summary>
    [Serializable]
    public class NetResult
    {
        /// <summary>
        /// 当前网络结果的唯一Id
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// 当前网路结果的父Id
        /// 通常情况下,当前网络节点为最后一个网络节点,则该父Id等于上一个网络节点的id
        /// 若当前网络节点不是最后一个网络节点,则该id等于最后一个网络节点的Id
        /// </summary>
        public string ParentId { get; set; }
        /// <summary>
        /// 进行检测的网络名称
        /// </summary>
        public string NetName { get; set; }

        /// <summary>
        /// 跑完网络所得到的缺失集合
        /// </summary>
        public List<DefectDetail> DetectDetails { get; set; } = new List<DefectDetail>();
        /// <summary>
        /// 表示该网络下的缺失检测的结果是否已处理
        /// 一般为缺失后续操作完成
        /// </summary>
        public EnumHelper.ResultState CurResult { get; set; } = EnumHelper.ResultState.TBD;
        /// <summary>
        /// 是否已被废弃
        /// </summary>
        public bool IsAbandoned { get; set; } = false;
        /// <summary>
        /// 检测时间
        /// </summary>
        public DateTime DetectTime { get; set; } = DateTime.Now;

        /// <summary>
        /// An AutoResetEvent releases one waiting thread per Set and then resets. A Set with no
        /// waiter stays signaled until the next wait.
        /// </summary>
        public AutoResetEvent CompleteResultHandle = new AutoResetEvent(false);

        /// <summary>
        /// 结果已保存：通过CompleteResultHandle通知等待该结果的线程
        /// </summary>
        public void Save()
        {
            CompleteResultHandle.Set();
        }

        public void SetResult()
        {
            var defects = DetectDetails.Where(u => !u.IsAbandoned);
            // No remaining defect gives OK, which includes an empty list.
            if (!defects.Any())
            {
                CurResult = EnumHelper.ResultState.OK;
            }
            else
            {
                // Picks the state with the lowest enum value among the remaining defects, the same
                // rule DetectResult.SetResult applies across networks.
                CurResult = defects.GroupBy(u => u.FinalResult).OrderBy(u => u.Key).First().First().FinalResult;
            }
        }

        public NetResult CloneWithoutImage()
        {
            // The clone builds its own unsignaled event, so it does not share the source's event.
            // Its fresh DetectTime is overwritten by the copy below.
            NetResult result = new NetResult();
            result.NetName = NetName;
            if (DetectDetails.Count > 0)
            {
                result.DetectDetails = DetectDetails.ConvertAll(u => u.Clone());
            }
            result.CurResult = CurResult;
            result.IsAbandoned = IsAbandoned;
            result.DetectTime = DetectTime;
            result.Id = Id;
            result.ParentId = ParentId;
            return result;
        }
    }
}
