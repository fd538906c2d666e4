/*
 * Runs a machine-learning vision device through its lifecycle. Start points CSV logging at the
 * configured log path, lets the subclass build its vision tools, fills in each defect filter's
 * name and net from the configured nets, and then fetches the HALCON script tool pools from the
 * global container. Stop closes every queued vision tool and empties the collection. Init, Pause
 * and Resume do nothing.
 */
using Autofac;
using Calnoren.Common.Helper;
using Calnoren.Common.Interface;
using Calnoren.Common.Model;
using HalconDotNet;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;

namespace Calnoren.Common.Base
{
    public abstract partial class MachineLearningBase : DeviceBase, IHalconToolResetter
    {
        /// <summary>
        /// Start calls this hook after CSV logging is pointed at the log path and before the defect
        /// filters are filled in.
        /// </summary>
        protected abstract void InitialMLVisionTools();
        private const string KEY_NET = "NetResult";
        private const string KEY_DEFECT = "Defect";
        private const string KEY_DETECTION = "Detection";

        /// <summary>
        /// The CSV header rows are comma-separated, so each column name must stay free of commas to
        /// keep the column count intact.
        /// </summary>
        private const string Product_CSV_Head = "检测时间,产品编号,产品索引,检测项,检测结果,预处理结果,标准检测结果,网络检测结果,缺陷明细";
        private const string Part_CSV_Head = "检测时间,产品编号,缺陷编号,缺陷父级编号,备注,检测项,已放弃,网络名称,图片索引,最终结果,网络检测结果,缺陷名称,长度,高度,可能性,不确定性,缺陷面积,切图检测面积,实际面积,X,Y";
        private const string FAI_CSV_Head = "检测时间,产品编号,检测名称,标准值,公差上限,公差下限,检测数值,检测结果";
        private const string AfterHandle_Head = "时间,PID,检测项";

        /// <summary>
        /// 检测显示
        /// </summary>
        public event Action<string, List<DetectResult>, string, Bitmap, List<string>, List<IShapeElement>, string> OnDetectionDisplay;
        public event Action<string, List<CropMatrix>> OnCropParamsOutput;

        /// <summary>
        /// The as-cast yields null when InitialConfig is another config type, and every IConfig use
        /// in Start would then throw.
        /// </summary>
        public MLInitialConfigBase IConfig => InitialConfig as MLInitialConfigBase;

        protected override void Init()
        {
        }

        protected override void Pause()
        {
        }

        protected override void Resume()
        {
        }

        protected override void Start()
        {
            CSVHelper.BaseDirectory = IConfig.LogPath;
            InitialMLVisionTools();
            InitialDefectFilter();
            string Message;
            // A failed pool lookup is logged and then rethrown as a ProcessException, so Start
            // aborts after the tools are already built.
            if (!ResetHalconTool(out Message))
            {
                LogAsync(DateTime.Now, EnumHelper.LogLevel.Error, Message);
                throw new ProcessException(Message);
            }
        }

        protected override void Stop()
        {
            // Closes every tool in every queue before clearing, because clearing first would drop
            // the only references to tools still open; ToList iterates a copy of the collection.
            MLVisionToolCollection.ToList().ForEach(n => n.Value.ToolQueue.ForEach(t => t.Close()));
            MLVisionToolCollection.Clear();
        }

        /// <summary>
        /// 初始化缺陷过滤器
        /// </summary>
        protected void InitialDefectFilter()
        {
            // For each filter, the nets are searched in order and the first defect with a matching
            // Id supplies the name; a filter with no match keeps its old values.
            IConfig.DefectFilterCollection.ForEach(d =>
            {
                bool isFind = false;
                foreach (var net in IConfig.NetCollections)
                {
                    foreach (var defect in net.DefectList)
                    {
                        if (defect.Id == d.DefectId)
                        {
                            d.DefectName = defect.ShowName;
                            d.NetName = net.Name;
                            isFind = true;
                            break;
                        }
                    }
                    // The inner break only leaves the defect loop, so this flag is what stops the
                    // search over the remaining nets.
                    if (isFind)
                    {
                        break;
                    }
                }
            });
        }

        /// <summary>
        /// Builds one script tool pool per HALCON script path of the process config, sized by the
        /// HalconTool device's pool setting (defaults when there is none). The process registers it
        /// before the container is built, so that Start can resolve it:
        /// GlobalVar.Builder.Register(c => MachineLearningBase.CreateHalconToolPools(c.Resolve&lt;IProcessConfig&gt;())).SingleInstance();
        /// </summary>
        public static Dictionary<string, ToolPool<HDevEngineTool>> CreateHalconToolPools(IProcessConfig config)
        {
            // Uses the first HALCON tool config only; if there is none, the ToolPoolSetting
            // defaults apply.
            var setting = config.DeviceConfigs.OfType<HalconAlgorithemToolInitialConfig>().FirstOrDefault()?.HalconToolPoolSetting ?? new ToolPoolSetting();
            // Distinct prevents ToDictionary from throwing on duplicate keys, so the paths a, b, a
            // yield two pools.
            return config.GetHalconToolPathList().Distinct().ToDictionary(p => p, p =>
            {
                var pool = new ToolPool<HDevEngineTool>();
                pool.Initial<HDevEngineTool>(setting.InitialNum, setting.MaxNum, setting.RecycleThreshold, setting.IsLockAvaiable, new object[] { new HalconToolParam { AlgorithemPath = p } });
                return pool;
            });
        }

        public bool ResetHalconTool(out string message)
        {
            message = "";
            try
            {
                using var scope = GlobalVar.Container.BeginLifetimeScope();
                // Any resolve failure, such as an unregistered dictionary, is caught below and
                // returned as false with the exception text.
                HalconToolCollection = GlobalVar.Container.Resolve<Dictionary<string, ToolPool<HDevEngineTool>>>();
                return true;
            }
            catch (Exception ex)
            {
                message = ExceptionHelper.GetExceptionMessage(ex);
                return false;
            }
        }
    }
}
