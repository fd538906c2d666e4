namespace Calnoren.Common.Model.Helper
{
    /// <summary>
    /// 唯一ID生成器。每个键有自己的计数器，ID形如“键_序号”或“键_名称_序号”，线程安全。
    /// </summary>
    public class UIDGenerator
    {
        private static readonly UIDGenerator _instance = new UIDGenerator();

        /// <summary>
        /// 单例
        /// </summary>
        public static UIDGenerator Instance => _instance;

        private readonly Dictionary<string, long> _counters = new Dictionary<string, long>();
        private readonly object _lock = new object();

        private UIDGenerator()
        {
        }

        /// <summary>
        /// 获取ID，名称计入ID。名称为空时与不计入名称相同。
        /// </summary>
        public string GetUIDWithKey(string key, string name)
        {
            return GetUIDWithKey(key, name, true);
        }

        /// <summary>
        /// 获取ID。序号按键递增，所以同一个键下的ID不会重复，与名称无关。
        /// Example: ("Defect", "", false) gives "Defect_1", then "Defect_2"; ("D", "Top", true)
        /// gives "D_Top_1".
        /// </summary>
        /// <param name="key">键</param>
        /// <param name="name">名称</param>
        /// <param name="isNameIncluded">true：名称计入ID false：ID只含键和序号</param>
        public string GetUIDWithKey(string key, string name, bool isNameIncluded)
        {
            key ??= "";
            long no;
            lock (_lock)
            {
                _counters.TryGetValue(key, out no);
                no++;
                _counters[key] = no;
            }
            if (isNameIncluded && !string.IsNullOrWhiteSpace(name))
            {
                return $"{key}_{name}_{no}";
            }
            return $"{key}_{no}";
        }
    }
}
