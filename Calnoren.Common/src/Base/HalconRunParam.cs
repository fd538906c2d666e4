/*
 * Bundles the named input tuples and objects for an algorithm run, with the names of the tuples
 * and objects to return; every collection starts out empty.
 */
using System.Collections.Generic;
using HalconDotNet;

namespace Calnoren.Common.Base
{
    public class HalconRunParam
    {
        public Dictionary<string, HTuple> InputTuples { get; set; } = new Dictionary<string, HTuple>();
        public Dictionary<string, HObject> InputObjs { get; set; } = new Dictionary<string, HObject>();
        public List<string> OutputTuples { get; set; } = new List<string>();
        public List<string> OutputObjs { get; set; } = new List<string>();
    }
}
