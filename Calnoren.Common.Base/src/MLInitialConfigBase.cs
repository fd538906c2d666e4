/*
 * Holds the settings shared by machine-learning inspections: networks supplied by subclasses,
 * detection pipelines, GPU count, timeout, image export, display and tool pool settings, and
 * defect filters. Defect enable switches have no storage of their own. DefectSwitchCollection
 * reads and writes through DefectSwitchCollection_BK and merges it with the IsEnabled flags on
 * every network defect definition and on every OutputSpec_Pre spec of every network step. The live
 * flags sit on those objects, and the backup list records them by id and name. GetSpecList and
 * GetHalconToolPathList walk the same detection tree to gather specs and script paths.
 */
using Calnoren.Common.Helper;
using Calnoren.Common.Interface;
using Calnoren.Common.Model;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Linq;

namespace Calnoren.Common.Base
{
    /// <summary>
    /// 该基类为 机器学习类算法 进行通用参数的初始化封装
    /// 参数包括 网络封装，缺陷定义，缺陷开关，检测流程封装，缺陷显示设置
    /// </summary>
    public abstract class MLInitialConfigBase : InitialConfigBase, IDefectSwitcher, ISpecCollector, IHalconToolPath
    {
        /// <summary>
        /// 网络集合
        /// </summary>
        public abstract List<INetDefinition> NetCollections { get; set; }
        /// <summary>
        /// 检测配置集合
        /// </summary>
        [ResCategory("检测配置")]
        [ResDescription("检测配置集合")]
        [ResDisplayName("检测配置")]
        [TypeConverter(typeof(CollectionCountConvert))]
        [Editor(typeof(ComplexCollectionEditor<DetectionConfig>), typeof(UITypeEditor))]
        public List<DetectionConfig> DetectionConfigs { get; set; } = new List<DetectionConfig>();

        /// <summary>
        /// GPU数量
        /// </summary>
        [ResCategory("检测配置")]
        [ResDescription("GPU数量")]
        [ResDisplayName("GPU数量")]
        public virtual int GPUNums { get; set; } = 1;


        /// <summary>
        /// 图片保存目录
        /// </summary>
        [ResCategory("图片保存设置")]
        [ResDescription("图片保存目录")]
        [ResDisplayName("图片保存目录")]
        [Editor(typeof(Helper.FoldDialogEditor), typeof(UITypeEditor))]
        public string ImageFolder { get; set; }
        /// <summary>
        /// 检测处理超时，单位ms
        /// </summary>
        [ResCategory("超时配置")]
        [ResDescription("检测处理超时，单位ms")]
        [ResDisplayName("检测超时")]
        public int DetectionTimeout { get; set; } = 1000;

        /// <summary>
        /// 图片导出分类信息
        /// </summary>
        [ResCategory("导出配置")]
        [ResDescription("图片导出分类信息")]
        [ResDisplayName("图片导出分类信息")]
        [TypeConverter(typeof(SimpleCollectionConvert<string>))]
        [Editor(typeof(SimpleCollectionEditor<string>), typeof(UITypeEditor))]
        public List<string> ExportClassificationCollection { get; set; } = new List<string>();


        [ResCategory("显示设置")]
        [ResDescription("设置检测显示在界面的显示方式")]
        [ResDisplayName("检测显示设置")]
        [TypeConverter(typeof(CollectionCountConvert))]
        [Editor(typeof(DetectionGridCellDisplayEditor), typeof(UITypeEditor))]
        public List<DetectionDisplaySetting> DetectionDisplaySettingCollection { get; set; } = new List<DetectionDisplaySetting>();

        /// <summary>
        /// 检测标准显示配置
        /// </summary>
        [ResCategory("显示设置")]
        [ResDescription("检测标准显示配置")]
        [ResDisplayName("检测标准显示配置")]
        [TypeConverter(typeof(CollectionCountConvert))]
        [Editor(typeof(ComplexCollectionEditor<SpecDisplaySetting>), typeof(UITypeEditor))]
        public List<SpecDisplaySetting> SpecDisplaySettings { get; set; } = new List<SpecDisplaySetting>();

        /// <summary>
        /// 显示界面的刷新间隔，单位ms。设置为0时实时刷新
        /// </summary>
        [ResCategory("显示设置")]
        [ResDescription("显示界面的刷新间隔，单位ms。设置为0时实时刷新")]
        [ResDisplayName("界面刷新间隔")]
        public int RefreshInterval { get; set; } = 0;

        /// <summary>
        /// 缺陷显示设置明细集合
        /// </summary>
        [ResCategory("显示设置")]
        [ResDescription("缺陷显示设置明细集合")]
        [ResDisplayName("缺陷显示设置")]
        [TypeConverter(typeof(CollectionCountConvert))]
        [Editor(typeof(ComplexCollectionEditor<DefectDisplayOptionWithDetection>), typeof(UITypeEditor))]
        public List<DefectDisplayOptionWithDetection> DefectDisplayOptionCollection { get; set; } = new List<DefectDisplayOptionWithDetection>();


        /// <summary>
        /// 指定网络工具池设置
        /// </summary>
        [ResCategory("工具池设置")]
        [ResDescription("网络工具池设置，设置网络工具初始数量和最大数量。仅在未设置特定工具池设置时生效")]
        [ResDisplayName("网络工具池设置")]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public virtual ToolPoolSetting NetToolPoolSetting { get; set; } = new ToolPoolSetting();


        /// <summary>
        /// 指定网络工具池设置集合
        /// </summary>
        [ResCategory("工具池设置")]
        [ResDescription("网络工具池设置，针对特定GPU或特定网络设置网络工具初始数量和最大数量。")]
        [ResDisplayName("特定工具池设置")]
        [TypeConverter(typeof(CollectionCountConvert))]
        [Editor(typeof(ComplexCollectionEditor<ToolPoolSettingSpecific>), typeof(UITypeEditor))]
        public virtual List<ToolPoolSettingSpecific> NetToolPoolSettingCollection { get; set; } = new List<ToolPoolSettingSpecific>();

        /// <summary>
        /// 缺陷过滤器集合
        /// </summary>
        [ResCategory("缺陷配置")]
        [ResDescription("缺陷过滤器集合，同一缺陷同一判定多项过滤器之间为“或”关系")]
        [ResDisplayName("缺陷过滤器")]
        [TypeConverter(typeof(CollectionCountConvert))]
        [Editor(typeof(ComplexCollectionEditor<DefectFilter>), typeof(UITypeEditor))]
        public List<DefectFilter> DefectFilterCollection { get; set; } = new List<DefectFilter>();

        /// <summary>
        /// Excluded from Json.NET serialization because it is computed. The switch states are saved
        /// through DefectSwitchCollection_BK, and they reach the defects when this setter or
        /// SetDefectSwitch runs.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        [ResCategory("缺陷配置")]
        [ResDescription("缺陷开关集合，设置缺陷是否启用")]
        [ResDisplayName("缺陷开关集合")]
        [TypeConverter(typeof(DefectSwitchesConverter))]
        [Editor(typeof(DefectSwitchesEditor), typeof(UITypeEditor))]
        public List<DefectSwitchStatus> DefectSwitchCollection
        {
            get
            {
                // Each read refreshes the list from the current defect states and returns the
                // backup list itself. Editing its entries therefore edits
                // DefectSwitchCollection_BK directly, without touching the defects until the
                // setter runs.
                return GetDefectSwitch();
            }
            set
            {
                // Pushes each entry's IsEnable onto the matching specs and network defects, using
                // the matching rules in SetDefectSwitch.
                SetDefectSwitch(value);
            }
        }

        /// <summary>
        /// Persisted backing list for the switch states, hidden from the property grid. Entries are
        /// located by DefectId and DefectName, not by position.
        /// </summary>
        [Browsable(false)]
        public List<DefectSwitchStatus> DefectSwitchCollection_BK { get; set; } = new List<DefectSwitchStatus>();

        /// <summary>
        /// Synchronizes the backup list with the live flags and returns it. Entries are never
        /// removed, so switches for defects that no longer exist stay in the list with their last
        /// state. Network defects are processed before specs, so if a spec's Code equals a defect's
        /// ShowName, both update one entry and the spec's Id and IsEnabled win.
        /// </summary>
        public List<DefectSwitchStatus> GetDefectSwitch()
        {
            // This is the same list, not a copy: the additions and updates below mutate
            // DefectSwitchCollection_BK in place.
            var collection = DefectSwitchCollection_BK;

            // Every network and every defect is included regardless of the network's own IsEnabled
            // flag. A null NetCollections makes SelectMany throw here.
            NetCollections.SelectMany(u => u.DefectList).ToList().ForEach(d =>
            {
                // An entry matches by display name or by id. A renamed defect with the same Id
                // reuses its old entry, and a new defect with an old name takes over that entry.
                var exist = collection.FirstOrDefault(m => m.DefectName == d.ShowName || m.DefectId == d.Id);
                if (exist == null)
                {
                    exist = new DefectSwitchStatus();
                    collection.Add(exist);
                }
                // Both identifiers are overwritten, so an entry matched only by name adopts the
                // current Id. The live flag replaces the stored state: an entry {Name "Scratch",
                // IsEnable true} meeting a disabled defect "Scratch" ends with IsEnable false.
                exist.DefectId = d.Id;
                exist.DefectName = d.ShowName;
                exist.IsEnable = d.IsEnabled;
            });


            // Specs come from every detection and every network step, including disabled
            // detections, and are keyed by their Code instead of a display name.
            DetectionConfigs.SelectMany(u => u.NetExecuteSettingCollection.SelectMany(m => m.OutputSpec_Pre)).ToList().ForEach(s =>
            {
                var exist = collection.FirstOrDefault(m => m.DefectName == s.Code || m.DefectId == s.Id);
                if (exist == null)
                {
                    exist = new DefectSwitchStatus();
                    collection.Add(exist);
                }
                exist.DefectId = s.Id;
                exist.DefectName = s.Code;
                exist.IsEnable = s.IsEnabled;
            });


            return collection;
        }



        /// <summary>
        /// Adopts valueList by reference as the new backup list, then copies IsEnable onto the
        /// matching objects. Objects without a matching entry keep their current flag, and entries
        /// without a matching object are stored but change nothing.
        /// </summary>
        public void SetDefectSwitch(List<DefectSwitchStatus> valueList)
        {
            DefectSwitchCollection_BK = valueList;
            DetectionConfigs.ForEach(d =>
            {
                d.NetExecuteSettingCollection.ForEach(n =>
                {
                    n.OutputSpec_Pre.ForEach(s =>
                    {
                        // Specs match on Code alone, unlike GetDefectSwitch, which also accepts
                        // the Id. When names repeat, the first entry with that name wins.
                        var value = DefectSwitchCollection_BK.FirstOrDefault(u => u.DefectName == s.Code);
                        if (value != null)
                        {
                            s.IsEnabled = value.IsEnable;
                        }
                    });
                });
            });


            NetCollections.ForEach(n =>
            {
                n.DefectList.ForEach(d =>
                {
                    // Network defects match on Id, ShowName or the separate DefectName, so an
                    // entry created from a spec whose Code equals a defect's DefectName also
                    // switches that defect.
                    var value = DefectSwitchCollection_BK.FirstOrDefault(u => (u.DefectId == d.Id || u.DefectName == d.ShowName) || u.DefectName == d.DefectName);
                    if (value != null)
                    {
                        d.IsEnabled = value.IsEnable;
                    }
                });
            });
        }

        /// <summary>
        /// Returns every OutputSpec_Pre spec from every network step of every detection, enabled or
        /// not. As a side effect, it stamps each spec's Source with its location.
        /// </summary>
        public List<ISpec> GetSpecList()
        {
            List<ISpec> specList = new List<ISpec>();
            DetectionConfigs.ForEach(d =>
            {
                d.NetExecuteSettingCollection.ForEach(n =>
                {
                    // Source joins this config's Name with the detection and step names, each
                    // prefixed by an underscore and left out when blank. For example, Name "L1",
                    // detection "Top" and an unnamed step give "L1_Top".
                    n.OutputSpec_Pre.ForEach(s => s.Source = Name + (string.IsNullOrWhiteSpace(d.Name) ? "" : "_" + d.Name) + (string.IsNullOrWhiteSpace(n.Name) ? "" : "_" + n.Name));
                    specList.AddRange(n.OutputSpec_Pre);
                });
            });

            return specList;
        }

        public void AddSpec(ISpec spec)
        {

        }
        public void RemoveSpec(ISpec spec)
        {

        }

        /// <summary>
        /// Gathers the script paths of enabled detections only. Distinct drops repeated paths using
        /// case-sensitive string equality, so the same file written with different casing appears
        /// twice.
        /// </summary>
        public List<string> GetHalconToolPathList()
        {
            List<string> pathList = new List<string>();
            DetectionConfigs.ForEach(d =>
            {
                if (!d.IsEnabled) return;
                pathList.AddRange(d.GetHalconToolPathList());
            });
            return pathList.Distinct().ToList();
        }

        /// <summary>
        /// 指定网络工具池设置该类
        /// </summary>
        public class ToolPoolSettingSpecific : IComplexDisplay
        {
            /// <summary>
            /// GPU序号
            /// </summary>
            [ResCategory("\tGPU设置")]
            [ResDisplayName("GPU序号")]
            [ResDescription("GPU序号，指定该GPU的工具池设置。")]
            public int GPUIndex { get; set; } = 0;
            /// <summary>
            /// 检测网络名称
            /// </summary>
            [ResCategory("\t网络设置")]
            [ResDescription("检测网络")]
            [TypeConverter(typeof(NetDefinitionConverter))]
            [ResDisplayName("检测网络")]
            public string NetDefinitionName { get; set; } = "";

            /// <summary>
            /// 网络工具池参数
            /// </summary>
            [ResCategory("工具池设置")]
            [ResDescription("网络工具池设置，按照GPU序号设置网络工具初始数量和最大数量")]
            [ResDisplayName("网络工具池设置")]
            [TypeConverter(typeof(ExpandableObjectConverter))]
            public ToolPoolSetting NetToolPoolSetting { get; set; } = new ToolPoolSetting();

            public string GetDisplayText()
            {
                // For GPUIndex 0 and NetDefinitionName "NetA", this reads "GPU:0 NetA " followed
                // by the pool setting's own display text.
                return $"GPU:{GPUIndex} {NetDefinitionName} {NetToolPoolSetting.GetDisplayText()}";
            }
        }


    }
}
