/*
 * Buffers log messages in memory and writes them to daily text files from one background loop,
 * with CommonLogger as a static hook for messages that have no file of their own. Callers hand
 * LoggerHelper.LogAsync a LogMsg, and the first call starts a long-running loop. Every five
 * seconds that loop drains the shared queue into Log_[prefix_]yyyyMMdd.txt inside a yyyyMMdd
 * folder under LogPath, writing only messages at or above the current threshold. After at least
 * 1000 written lines the loop checks the file size; when it reaches GlobalVar.LogFileSizeLimit
 * megabytes, the loop renames the file with a time suffix so a fresh file starts. Failures inside
 * the loop go to CommonLogger, which only forwards them to whatever OnLog handler is set.
 */
using Calnoren.Common.Model;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Serialization;
using static Calnoren.Common.Helper.EnumHelper;

namespace Calnoren.Common.Helper
{
    /// <summary>
    /// 日志记录
    /// </summary>
    public class LoggerHelper
    {
        public event Action<DateTime, string> OnLogExceptionRaised;
        #region 属性
        /// <summary>
        /// 日志存放路径
        /// </summary>
        public string LogPath { get; set; }

        /// <summary>
        /// 日志所属模块，前缀名
        /// </summary>
        public string LogPrefix { get; set; }
        #endregion



        /// <summary>
        /// Shared between caller threads, which only enqueue, and the single writer loop, which
        /// only dequeues; ConcurrentQueue lets both sides run without taking the lock.
        /// </summary>
        private volatile ConcurrentQueue<LogMsg> _logQueue = new ConcurrentQueue<LogMsg>();
        private Task _logTask = null;
        private object _logLock = new object();

        /// <summary>
        /// Minimum level written to the file. It is applied when the writer drains the queue, not
        /// at enqueue time, so SetLogLevel also affects messages already queued; lower ones are
        /// dequeued and dropped.
        /// </summary>
        private LogLevel LogLevel = LogLevel.Information;
        #region 构造函数

        public LoggerHelper()
        {
        }
        public LoggerHelper(string logPath, string logPrefix, LogLevel logLevel = LogLevel.Information)
        {
            LogPath = logPath;
            LogPrefix = logPrefix;
            LogLevel = logLevel;
        }
        #endregion
        public void SetLogLevel(LogLevel logLevel)
        {
            if (LogLevel != logLevel) LogLevel = logLevel;
        }

        /// <summary>
        /// Returns to the caller at once and cannot be awaited, being async void. The enqueue
        /// itself runs on a pool thread, so two calls are not guaranteed to reach the queue in call
        /// order.
        /// </summary>
        public async void LogAsync(LogMsg msg)
        {
            await Task.Run(() =>
            {
                _logQueue.Enqueue(msg);

                // Double-checked start: the outer test skips the lock once the writer exists, and
                // the inner test stops two threads that both saw null from starting two writers.
                if (_logTask == null)
                {
                    lock (_logLock)
                    {
                        if (_logTask == null)
                        {
                            // The writer never ends, so it gets its own thread rather than a pool thread.
                            _logTask = Task.Factory.StartNew(() =>
                            {
                                while (true)
                                {
                                    try
                                    {
                                        // The target day comes from the clock at each pass, not
                                        // from LogMsg.LogTime, so messages queued just before
                                        // midnight land in the next day's folder and file.
                                        DateTime dt = DateTime.Now;
                                        string directory = Path.Combine(LogPath, dt.ToString("yyyyMMdd") ?? "");
                                        // The day folder is created on every pass, even when
                                        // nothing is queued.
                                        if (!Directory.Exists(directory))
                                        {
                                            Directory.CreateDirectory(directory);
                                        }
                                        if (_logQueue.Count > 0)
                                        {
                                            string fileName = Path.Combine(directory, "Log_" + (string.IsNullOrWhiteSpace(LogPrefix) ? "" : LogPrefix + "_") + dt.ToString("yyyyMMdd") + ".txt");
                                            try
                                            {
                                                // Because of the WriteTime test, the file size is
                                                // read at most once per 1000 written lines.
                                                if (File.Exists(fileName) && WriteTime >= 1000)
                                                {
                                                    //转移文件
                                                    FileInfo file = new FileInfo(fileName);
                                                    // Integer division gives whole megabytes, so sizes
                                                    // are rounded down before comparing: a 5.9 MB file
                                                    // counts as 5 and stays below a limit of 6.
                                                    if (file.Length / 1024 / 1024 >= GlobalVar.LogFileSizeLimit)
                                                    {
                                                        //转移至备份文件
                                                        File.Move(fileName, Path.Combine(directory, $"Log_{(string.IsNullOrWhiteSpace(LogPrefix) ? "" : LogPrefix + "_")}{dt.ToString("yyyyMMdd")}_{dt.ToString("HHmmss")}.txt"));

                                                    }
                                                    // The counter resets whether or not the file was
                                                    // moved, so the next size check waits for another
                                                    // 1000 lines.
                                                    WriteTime = 0;
                                                }

                                            }
                                            catch (Exception ex2)
                                            {
                                                // A failed move is only reported; the pass still
                                                // writes to the same file name below.
                                                CommonLogger.LogAsync(DateTime.Now, LogLevel.Error, "复制Log文件异常，" + ExceptionHelper.GetExceptionMessage(ex2));

                                            }

                                            // Opens in append mode and creates the file if it is
                                            // missing, so after a rename above this starts a new
                                            // file.
                                            using (StreamWriter writer = new StreamWriter(fileName, true, Encoding.UTF8))
                                            {

                                                LogMsg logMsg = null;
                                                while (_logQueue.TryDequeue(out logMsg))
                                                {
                                                    // Messages below the threshold are consumed here
                                                    // without being written.
                                                    if (logMsg.LogLevel >= LogLevel)
                                                    {
                                                        writer.WriteLine($"{logMsg.LogTime.ToString("yyyy-MM-dd HH:mm:ss.fff")}[{logMsg.ThreadId}]\t{logMsg.LogLevel.GetEnumDescription()}\t{logMsg.Msg}");
                                                        WriteTime++;
                                                    }
                                                }
                                                writer.Flush();
                                                writer.Close();
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        // Any other failure in the pass is reported. Messages not
                                        // yet dequeued stay queued for the next pass, but any
                                        // dequeued before the error are lost.
                                        CommonLogger.LogAsync(DateTime.Now, LogLevel.Error, "日志记录异常，" + ExceptionHelper.GetExceptionMessage(ex) + "\r\n等待5s后重试");

                                    }
                                    finally
                                    {
                                        // The sleep sits in finally, so every pass (empty,
                                        // successful or failed) is followed by a five-second wait;
                                        // messages therefore reach disk up to about five seconds
                                        // after they are queued.
                                        Thread.Sleep(5000);
                                    }

                                }
                            }, TaskCreationOptions.LongRunning);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Lines written since the last size check; touched only by the writer loop.
        /// </summary>
        private int WriteTime = 0;

        public void LogAsync(DateTime dt, LogLevel logLevel, string msg)
        {
            LogAsync(new LogMsg(dt, logLevel, msg));
        }
    }

    /// <summary>
    /// Static relay with no file output: each message goes to OnLog on the caller's thread and is
    /// dropped when no handler is set.
    /// </summary>
    public static class CommonLogger
    {
        /// <summary>
        /// A public field rather than an event, so assigning it with = from outside replaces any
        /// handler already there.
        /// </summary>
        public static Action<LogMsg> OnLog;

        public static void LogAsync(LogLevel loglevel, string msg)
        {
            LogAsync(DateTime.Now, loglevel, msg);
        }

        public static void LogAsync(DateTime dt, LogLevel logLevel, string msg)
        {
            LogMsg message = new LogMsg(dt, logLevel, msg);
            OnLog?.Invoke(message);
        }
    }

    /// <summary>
    /// One log entry as queued by LoggerHelper. ThreadId and MsgSource are not set by the
    /// constructor, so they stay 0 and null unless the caller fills them.
    /// </summary>
    public class LogMsg
    {
        public LogMsg()
        {
        }
        public LogMsg(DateTime dt, LogLevel logLevel, string msg)
        {
            LogTime = dt;
            LogLevel = logLevel;
            Msg = msg;
        }
        public DateTime LogTime { get; set; }
        public LogLevel LogLevel { get; set; }
        public string Msg { get; set; }
        public string MsgSource { get; set; }

        public int ThreadId { get; set; }

        /// <summary>
        /// Short display form with time of day and MsgSource; the file line written by LoggerHelper
        /// uses the full date, ThreadId and level instead.
        /// </summary>
        public override string ToString()
        {
            return $"{LogTime.ToString("HH:mm:ss.fff")}\t{MsgSource}\t{Msg}";
        }
    }
}
