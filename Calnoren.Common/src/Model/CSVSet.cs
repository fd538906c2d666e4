using System.Collections.Concurrent;

namespace Calnoren.Common.Model
{
    /// <summary>
    /// CSV文件的相关集合
    /// </summary>
    public class CSVSet
    {
        /// <summary>
        /// 文件名
        /// </summary>
        public string FileName { get; set; }
        /// <summary>
        /// 文件全路径
        /// </summary>
        public string FullPath { get; set; } = "";
        /// <summary>
        /// 锁对象
        /// </summary>
        public object LockObj { get; set; } = new object();
        /// <summary>
        /// CSV自负文件的写线程
        /// </summary>
        public Task CSVTask { get; set; } = null;
        /// <summary>
        /// CSV文件的表头，如果为空，则不添加表头
        /// </summary>
        public string CSVHead { get; set; } = "";

        /// <summary>
        /// CSV文件数据数组
        /// </summary>
        public ConcurrentQueue<string> CSVData { get; set; } = new();

        /// <summary>
        /// 文件是否已创建
        /// </summary>
        public bool IsFileCreated { get; set; } = false;

        /// <summary>
        /// 文件已写入次数
        /// </summary>
        public int WriteTime = 0;
    }
}
