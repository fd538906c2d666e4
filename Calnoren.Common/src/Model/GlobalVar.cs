/*
 * Process-wide constants and services: fixed strings, a lazily built Autofac container, a resource
 * manager, a running counter and the CSV size limit that CSVHelper checks.
 */
using Autofac;
using Autofac.Builder;
using System.Resources;

namespace Calnoren.Common.Model
{
    /// <summary>
    /// 全局变量类
    /// </summary>
    public static class GlobalVar
    {
        /// <summary>
        /// 主流程
        /// </summary>
        public const string SOURCE_PROCESS = "主流程";

        /// <summary>
        /// 分隔符
        /// </summary>
        public const string SEPERATOR = "|";

        public const float WIDTH_RATIO = 0.026f;

        /// <summary>
        /// Autofac容器
        /// </summary>
        public static IContainer Container 
        {
            // All registrations must be on Builder before the first read. The container is built
            // once under a double-checked lock, and later registrations or a replaced Builder do
            // not affect it.
            get
            {
                //如果container是空，说明还未构建容器，则进行构建
                if (container==null)
                {
                    lock (containerLock)
                    {
                        if (container == null)
                        {
                            container = Builder.Build();
                        }
                    }
                }
                return container;
            }
        }
        /// <summary>
        /// Autofac 容器构建器
        /// </summary>
        public static ContainerBuilder Builder { get; set; } = new ContainerBuilder();
        private static object containerLock = new object();
        private static IContainer container = null;
        /// <summary>
        /// 资源管理器
        /// </summary>
        public static ResourceManager RM { get; set; }

        /// <summary>
        /// 每个窗体的标识符，方便今后不同窗体的对象查看删除操作
        /// </summary>
        public static int IncreaseNum
        {
            get
            {
                // Each read increments the counter, so reading this property has a side effect. In
                // a single thread the first read returns 1 and the next returns 2.
                Interlocked.Increment(ref increaseNum);
                return increaseNum;
            }
        }

        /// <summary>
        /// Starts at zero and is changed only through IncreaseNum.
        /// </summary>
        private static int increaseNum = 0;

        /// <summary>
        /// CSV文件大小限制，单位1MB，超过则移动备份
        /// </summary>
        public static int LogFileSizeLimit = 100;
    }
}
