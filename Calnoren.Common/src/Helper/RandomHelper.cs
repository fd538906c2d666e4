/*
 * Shared random integers with an inclusive upper bound, locked because one Random instance is not
 * thread-safe.
 */
namespace Calnoren.Common.Helper
{
    /// <summary>
    /// 随机数助手，线程安全
    /// </summary>
    public static class RandomHelper
    {
        private static readonly Random _random = new Random();

        /// <summary>
        /// 获取min到max（含）之间的随机整数
        /// </summary>
        public static int GetRandomInt(int min, int max)
        {
            lock (_random)
            {
                // Next excludes its upper bound, so adding 1 makes max reachable: (1, 6) yields 1
                // through 6.
                return _random.Next(min, max + 1);
            }
        }
    }
}
