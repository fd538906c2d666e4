using static Calnoren.Common.Helper.EnumHelper;

namespace Calnoren.Common.Helper {
    /// <summary>
    ///     异常通信协助器
    /// </summary>
    public class ProcessException : Exception {
        public ProcessException() {
        }

        /// <summary>
        /// ex must not be null, because its Message is read in the base call.
        /// </summary>
        public ProcessException(Exception ex, ExceptionLevel lvl = ExceptionLevel.Warning) : base(
            ex.Message, ex) {
            Level = lvl;
            ExceptionNotice();
        }

        public ProcessException(string error, Exception ex = null,
            ExceptionLevel lvl = ExceptionLevel.Warning) : base(error, ex) {
            Level = lvl;
            ExceptionNotice();
        }

        /// <summary>
        ///     异常等级
        /// </summary>
        public ExceptionLevel Level { get; set; } = ExceptionLevel.Warning;

        /// <summary>
        ///     异常通知
        /// </summary>
        public void ExceptionNotice() {
        }
    }

    /// <summary>
    ///     异常扩展类
    /// </summary>
    public static class ExceptionHelper {
        /// <summary>
        ///     日志级别
        /// </summary>
        public static LogLevel LogLevel = LogLevel.Information;

        /// <summary>
        ///     获取全部异常信息
        /// </summary>
        /// <param name="ex"></param>
        /// <returns></returns>
        public static string GetExceptionMessage(this Exception ex) {
            // Inner exceptions are appended recursively, so the full chain appears on one line.
            var msg = "异常信息：" + ex.Message;
            if (ex.InnerException != null)
                msg += "；\t内部异常信息：" + ex.InnerException.GetExceptionMessage();
            // The stack trace is included only at Detail level or lower, to keep normal logs short.
            if (LogLevel <= LogLevel.Detail)
                msg += "；\r\n\t\tStackTrace:" + ex.StackTrace;
            return msg;
        }
    }

    /// <summary>
    ///     权限异常
    /// </summary>
    public class AuthorityException : ProcessException {
        public AuthorityException() {
        }
    }
}
