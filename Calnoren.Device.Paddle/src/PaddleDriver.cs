/*
 * Builds and keeps the pools of Paddle inference tools that the machine-learning device draws on.
 * InitialMLVisionTools closes every tool in the existing pools and empties MLVisionToolCollection.
 * It then creates one ToolPool per enabled PaddleNetDefinition, keyed by network name and filled
 * with PaddleToolWrap instances built from a PaddleToolInitialParam. With a positive GPU count,
 * each allowed GPU gets its own set of tools merged into that network's pool; otherwise one pool
 * is built with the default GPU value. Each pool's OnElementOutput feeds ToolPool_OnElementOutput,
 * which raises ExecuteTimes, the value PaddleToolWrap.CompareTo ranks tools by.
 */
using Calnoren.Common.Base;
using Calnoren.Common.Helper;
using Calnoren.Common.Model;
using System;
using System.Linq;

namespace Calnoren.Device.Paddle
{
    /// <summary>
    /// Registers this class as the Device entry of the Paddle group; the config, operation-config
    /// and run-control classes carry the same key with their own type.
    /// </summary>
    [DeviceAttribute("Paddle", "飞桨平台", EnumHelper.DeviceAttributeType.Device)]
    public class PaddleDriver : MachineLearningBase
    {
        /// <summary>
        /// Nothing in this code hands the driver a queue of images to loop over (detection runs
        /// through RunMLDetectionSync/Async and Run), so the loop versions have no work.
        /// </summary>
        public override void CheckImage()
        {
        }

        public override void CheckImageWithTimeout()
        {
        }

        protected override void InitialMLVisionTools()
        {
            // Old tools are closed before the collection is cleared, which ends each wrapper's
            // worker loop and calls its ToolBase.Close; ToList copies the entries before they are
            // walked.
            MLVisionToolCollection.ToList().ForEach(n =>
            {
                n.Value.ToolQueue.ForEach(t =>
                {
                    t.Close();//关闭老的工具池中的工具
                });
            });
            MLVisionToolCollection.Clear();
            IConfig.NetCollections.ForEach(n =>
            {
                // Other INetDefinition types and disabled nets are skipped, so after the Clear
                // above they have no entry at all.
                if (n is PaddleNetDefinition net && net.IsEnabled)
                {
                    ToolPool<IMLVisionTool> toolPool = new ToolPool<IMLVisionTool>();
                    // A count of zero or less takes the single-pool branch; a positive count loops
                    // over GPU indices 0 to GPUNums-1.
                    if (IConfig.GPUNums > 0)//存在多GPU
                    {
                        for (int i = 0; i < IConfig.GPUNums; i++)
                        {
                            var initialNum = IConfig.NetToolPoolSetting.InitialNum;
                            var maxNum = IConfig.NetToolPoolSetting.MaxNum;
                            var recycleThreshold = IConfig.NetToolPoolSetting.RecycleThreshold;
                            var isLockAvaiable = IConfig.NetToolPoolSetting.IsLockAvaiable;
                            // An empty net.GPUNums list allows every GPU; otherwise only listed
                            // indices load. Example: IConfig.GPUNums 3 with net.GPUNums [0,2]
                            // builds tools on GPUs 0 and 2 and skips 1.
                            if (net.GPUNums.Count != 0 && !net.GPUNums.Contains(i))
                            {
                                continue; 
                            }
                                var param = new PaddleToolInitialParam() { NetDefinition = net, CurrentGPUNum = i };
                                // The first entry whose GPUIndex matches and whose
                                // NetDefinitionName is blank or equal to this net replaces all
                                // four global settings together; a blank name applies to every
                                // network on that GPU, and list order decides between several
                                // matches.
                                var toolSettingInPara = IConfig.NetToolPoolSettingCollection.FirstOrDefault(u => u.GPUIndex == i && (string.IsNullOrWhiteSpace(u.NetDefinitionName) || u.NetDefinitionName == net.Name));//可能存在单独设置工具池内工具数量的情况
                                if (toolSettingInPara != null)//存在专属设置
                                {
                                    initialNum = toolSettingInPara.NetToolPoolSetting.InitialNum;
                                    maxNum = toolSettingInPara.NetToolPoolSetting.MaxNum;
                                    recycleThreshold = toolSettingInPara.NetToolPoolSetting.RecycleThreshold;
                                    isLockAvaiable = toolSettingInPara.NetToolPoolSetting.IsLockAvaiable;
                                }
                                try
                                {
                                    // While the pool's queue is still empty, Initial fills the
                                    // pool itself; once it holds tools, each further GPU is built
                                    // in a separate pool and merged with Add, so one network pool
                                    // can hold tools for several GPUs.
                                    if (toolPool.ToolQueue.Count == 0)//为第一个工具
                                    {
                                        toolPool.Initial<PaddleToolWrap>(initialNum, maxNum, recycleThreshold, isLockAvaiable, new Object[] { param });
                                    }
                                    else//追加工具
                                    {
                                        ToolPool<IMLVisionTool> addPool = new ToolPool<IMLVisionTool>();
                                        addPool.Initial<PaddleToolWrap>(initialNum, maxNum, recycleThreshold, isLockAvaiable, new Object[] { param });
                                        toolPool.Add(addPool);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // A failure on one GPU is logged and the loop goes on, so a
                                    // network can end up with tools on only some GPUs.
                                    LogAsync(DateTime.Now, Common.Helper.EnumHelper.LogLevel.Error, ExceptionHelper.GetExceptionMessage(ex));//初始化失败
                                }

                            }
                        }
                        else//单GPU或无GPU
                        {
                            var initialNum = IConfig.NetToolPoolSetting.InitialNum;
                            var maxNum = IConfig.NetToolPoolSetting.MaxNum;
                            var recycleThreshold = IConfig.NetToolPoolSetting.RecycleThreshold;
                            var isLockAvaiable = IConfig.NetToolPoolSetting.IsLockAvaiable;
                            var param = new PaddleToolInitialParam() { NetDefinition = net };//GPU为-1 表示CPU模式
                            // Unlike the multi-GPU branch, this lookup ignores GPUIndex, so the
                            // first entry with a blank or matching name applies.
                            var toolSettingInPara = IConfig.NetToolPoolSettingCollection.FirstOrDefault(u => (string.IsNullOrWhiteSpace(u.NetDefinitionName) || u.NetDefinitionName == net.Name));//可能存在单独设置工具池内工具数量的情况
                            if (toolSettingInPara != null)//存在专属设置
                            {
                                initialNum = toolSettingInPara.NetToolPoolSetting.InitialNum;
                                maxNum = toolSettingInPara.NetToolPoolSetting.MaxNum;
                                recycleThreshold = toolSettingInPara.NetToolPoolSetting.RecycleThreshold;
                                isLockAvaiable = toolSettingInPara.NetToolPoolSetting.IsLockAvaiable;
                            }
                            try
                            {
                                toolPool.Initial<PaddleToolWrap>(initialNum, maxNum, recycleThreshold, isLockAvaiable, new Object[] { param });
                            }
                            catch (Exception ex)
                            {
                                LogAsync(DateTime.Now, Common.Helper.EnumHelper.LogLevel.Error, ExceptionHelper.GetExceptionMessage(ex));//初始化失败
                            }
                        }
                        // The pool is subscribed and stored even after a logged failure; assigning
                        // by name replaces any earlier pool with the same name, so of two enabled
                        // definitions sharing a name only the last is kept.
                        toolPool.OnElementOutput += ToolPool_OnElementOutput;//订阅输出事件
                        MLVisionToolCollection[net.Name] = toolPool;//载入网络工具

                }
            });

        }
        /// <summary>
        /// Runs on each pool's OnElementOutput. Every other PaddleToolWrap in all pools, across
        /// networks, that shares the tool's GPU gets ExecuteTimes raised by one; the handed-out
        /// tool stays unchanged. Example: A, B, C on GPU 0 and D on GPU 1; output of A raises B and
        /// C and leaves A and D.
        /// </summary>
        private void ToolPool_OnElementOutput(IMLVisionTool obj)
        {
            if (obj is PaddleToolWrap tool)//执行了一次检测，增加其它备用池内工具的比重值
            {
                MLVisionToolCollection.SelectMany(u => u.Value.ToolQueue).ToList().ForEach(s =>
                {
                    if (s is PaddleToolWrap paddle)
                    {
                        if (paddle.Id != tool.Id && paddle.GPUNum == tool.GPUNum)//ID不相等而且GPUNum值相等
                        {
                            paddle.ExecuteTimes++;
                        }
                    }
                });
            }
        }
    }
}
