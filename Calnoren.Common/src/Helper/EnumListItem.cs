namespace Calnoren.Common.Helper
{
    /// <summary>
    /// 三值组合，枚举列表项用它保存（值，描述，名称）
    /// </summary>
    public class EnumListItem<T1, T2, T3>
    {
        public EnumListItem(T1 value, T2 description, T3 name)
        {
            Value = value;
            Description = description;
            Name = name;
        }

        /// <summary>
        /// 值
        /// </summary>
        public T1 Value { get; set; }

        /// <summary>
        /// 描述
        /// </summary>
        public T2 Description { get; set; }

        /// <summary>
        /// 名称
        /// </summary>
        public T3 Name { get; set; }
    }
}
