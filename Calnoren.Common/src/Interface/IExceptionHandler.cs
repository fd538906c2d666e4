/*
 * Implementers expose a settable callback that receives the time and the exception when an error
 * is handled.
 */
using Calnoren.Common.Helper;
using System;

namespace Calnoren.Common.Interface
{
    public interface IExceptionHandler
    {
        /// <summary>
        /// 当发生异常时需要的处理
        /// </summary>
        Action<DateTime, Exception> OnExceptionOccured { get; set; }
    }
}
