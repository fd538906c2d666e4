/*
 * Holds the outcome of an algorithm run: a success flag, a message, the consumed time, and named
 * output tuples and objects.
 */
using System.Collections.Generic;
using HalconDotNet;

namespace Calnoren.Common.Base
{
    public class HalconResult
    {
        public bool IsOK { get; set; }
        public string Message { get; set; }
        /// <summary>
        /// 算法消耗时间
        /// </summary>
        public int CosumedTime { get; set; }
        public Dictionary<string, HTuple> ResultTuples { get; set; }
        public Dictionary<string, HObject> ResultObjs { get; set; }
    }
}
