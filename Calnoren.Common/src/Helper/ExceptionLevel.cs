/*
 * Three severity levels, Info, Warning and Fatal, each carrying a ResDescription display label.
 */
using Calnoren.Common.Model;

namespace Calnoren.Common.Helper
{
    public enum ExceptionLevel
    {
        [ResDescription("信息")]
        Info,
        [ResDescription("警告")]
        Warning,
        [ResDescription("错误")]
        Fatal,
    }
}
