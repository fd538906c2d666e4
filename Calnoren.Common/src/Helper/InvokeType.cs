/*
 * Three invocation categories (none, test and calibration), each tagged with a ResDescription
 * display label.
 */
using Calnoren.Common.Model;

namespace Calnoren.Common.Helper
{
    public enum InvokeType
    {
        [ResDescription("不公开调用")]
        NoneInvoke,
        [ResDescription("测试调用")]
        TestInvoke,
        [ResDescription("标定调用")]
        CalibInvoke
    }
}
