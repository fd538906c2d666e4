/*
 * Buffers CSV lines per file name and writes them to disk in the background. Each call queues one
 * line. The first call for a given name also creates a CSVSet for it and starts a long-running
 * task. Each task loops forever: every three seconds it resolves the file path, creates the
 * directory, renames the file aside once it exceeds GlobalVar.LogFileSizeLimit megabytes, and
 * drains the queue into the file. The dictionary of CSVSet objects is the only state shared
 * between callers and writer tasks, and callers never touch the file themselves. Write failures go
 * out through OnCSVExceptionRaised, and the loop carries on.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Calnoren.Common.Helper;
using Calnoren.Common.Interface;

namespace Calnoren.Common.Model
{
    /// <summary>
    /// 记录CSV文件类型
    /// </summary>
    public class CSVHelper
    {
        #region fields

        /// <summary>
        /// One entry per file name passed to CSVOutputAsync. Entries are never removed, so each
        /// name keeps its queue and its writer task for the life of this object.
        /// </summary>
        private ConcurrentDictionary<string, CSVSet> csvSetDict = new();
        /// <summary>
        /// Starts empty, and the getter returns it as is until the setter runs. With an empty base,
        /// relative file names resolve against the process's current directory.
        /// </summary>
        private string baseDirectory = "";//CSV文件的基础路径
        #endregion

        #region properties

        /// <summary>
        /// 是否启动CSV记录
        /// </summary>
        public bool EnableCSVRecord { get; set; } = true;

        /// <summary>
        /// CSV文件的基础路径
        /// </summary>
        public string BaseDirectory
        {
            get => baseDirectory;
            set
            {
                baseDirectory = value;
                // A blank or relative value is discarded, not combined. Setting "logs" yields the
                // application base directory joined with "CSV", the same as setting nothing.
                if (string.IsNullOrWhiteSpace(baseDirectory) || !Path.IsPathRooted(baseDirectory))//不是全路径，则说明是相对路径，要补充
                {
                    baseDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CSV");
                }
            }
        }

        #endregion

        #region events

        /// <summary>
        /// CSV记录中遇到的异常
        /// </summary>
        public event Action<DateTime, string> OnCSVExceptionRaised;
        #endregion

        #region 输出
        /// <summary>
        /// A single lock for all file names. It guards only the creation of new CSVSet entries, not
        /// the per-line enqueue.
        /// </summary>
        private object lockObj = new object();
        /// <summary>
        /// 输出到文件
        /// </summary>
        /// <param name="fileName">CSV文件名</param>
        /// <param name="data">写入的信息</param>
        /// <param name="head">csv文件的表头</param>
        /// <returns></returns>
        public async Task CSVOutputAsync(string fileName, string data, string head = "")
        {
            // When recording is off the line is dropped rather than queued, so turning recording
            // back on does not replay it.
            if (!EnableCSVRecord) return;
            // Completion of this task means the line is queued, not that it is on disk.
            await Task.Run(() =>
            {
                CSVOutputSync(fileName, data, head);
            });
        }

        /// <summary>
        /// Double-checked creation: the unlocked ContainsKey is the fast path, and the re-check
        /// inside the lock stops two first callers for one name from starting two writer tasks. The
        /// header comes only from the call that creates the entry, and head values on later calls
        /// are ignored.
        /// </summary>
        private void CSVOutputSync(string fileName, string data, string head)
        {
            //查找key是否存在
            if (!csvSetDict.ContainsKey(fileName))//不存在
            {
                lock (lockObj)
                {
                    if (!csvSetDict.ContainsKey(fileName))//不存在
                    {
                        //设置属性
                        csvSetDict[fileName] = new CSVSet() { FileName = fileName, CSVHead = head };

                        //创建独立线程逐条写记录
                        csvSetDict[fileName].CSVTask = new Task((k) =>
                        {
                            //常规累加key就是string，但此处以参数形式传递，是为了避免在lamda表达式中使用闭包策略，导致数量增加的CSVSet对象无法回收导致内存溢出
                            CSVSet set = csvSetDict[k.ToString()];
                            // The loop has no exit. One dedicated thread per file name runs until
                            // the process ends, which is why the task is created LongRunning and
                            // can block on the delay below.
                            while (true)
                            {
                                //1.确认文件的全路径
                                if (string.IsNullOrWhiteSpace(set.FullPath))
                                {
                                    // FullPath is set on the first pass only. The yyyyMMdd folder
                                    // is therefore the date of that pass, and later passes keep
                                    // writing there.
                                    if (Path.IsPathRooted(fileName))//如果外面自己设置的是全路径，直接采用
                                    {
                                        set.FullPath = fileName;
                                    }
                                    else//相对路径，补充完整
                                    {
                                        set.FullPath = Path.Combine(BaseDirectory, DateTime.Now.ToString("yyyyMMdd") ?? "", fileName);
                                    }
                                }

                                //2.确认目录存在
                                try
                                {
                                    if (!Directory.Exists(Path.GetDirectoryName(set.FullPath)))
                                    {
                                        Directory.CreateDirectory(Path.GetDirectoryName(set.FullPath));
                                    }

                                    //3.确保文件存在，如果不在，就准备读取头部字符串
                                    set.IsFileCreated = File.Exists(set.FullPath);

                                    // A failed size check or rename is logged, and the pass still
                                    // writes to the current path.
                                    try
                                    {
                                        //4.检查文件大小。写入1000条以后才检查备份，确保备份文件有数据
                                        if (set.IsFileCreated && set.WriteTime >= 1000)//确保每份文件不要过大，内存不足以支持
                                        {
                                            FileInfo fi = new FileInfo(set.FullPath);
                                            // Size is compared in whole megabytes by integer
                                            // division, and only after WriteTime has counted 1000
                                            // lines since the last check. A file of 104,857,600
                                            // bytes gives 100, which meets the default limit of
                                            // 100.
                                            if (fi.Length / 1048576L >= GlobalVar.LogFileSizeLimit)//文件大小超过设置，移动文件
                                            {
                                                // Renames the file in place to its name plus _HHmmss
                                                // with a .csv extension, e.g. data.csv becomes
                                                // data_153012.csv. Clearing IsFileCreated makes the
                                                // next open write the header into the fresh file.
                                                File.Move(set.FullPath, Path.Combine(Path.GetDirectoryName(set.FullPath), Path.GetFileNameWithoutExtension(set.FullPath) + "_" + DateTime.Now.ToString("HHmmss") + ".csv"));
                                                set.IsFileCreated = false;
                                            }
                                            // The counter resets after every check, whether or not
                                            // the file was renamed, so the next check waits for
                                            // another 1000 lines.
                                            set.WriteTime = 0;//清零
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        CommonLogger.LogAsync(DateTime.Now, EnumHelper.LogLevel.Error, $"复制CSV文件{set.FileName}异常，{ex.GetExceptionMessage()}");//现写记录文件
                                    }

                                    //5.尝试写入文件
                                    using (StreamWriter sw = new StreamWriter(set.FullPath, true, Encoding.UTF8))
                                    {
                                        // IsFileCreated says whether the file existed before this
                                        // open (or was just renamed away), so the header goes only
                                        // at the top of a new file.
                                        if (!set.IsFileCreated)//如果文件没有创建过
                                        {
                                            sw.WriteLine(set.CSVHead);
                                        }

                                        string data = "";
                                        // Drains everything queued so far, including lines added
                                        // while this pass runs. WriteTime counts each written line
                                        // for the size check.
                                        while (set.CSVData.Count > 0)
                                        {
                                            //出栈
                                            if (set.CSVData.TryDequeue(out data))
                                            {
                                                sw.WriteLine(data);
                                                set.WriteTime++;
                                            }
                                        }
                                        sw.Flush();
                                    }
                                }
                                catch (Exception e)
                                {
                                    // Directory, open and write failures land here. The set stays
                                    // in the dictionary, and the next pass three seconds later
                                    // retries with the same path.
                                    OnCSVExceptionRaised?.Invoke(DateTime.Now, $"CSV文件{set.FullPath}写入异常，{e.GetExceptionMessage()}");//现写记录文件
                                }

                                //中间延时3秒，如果说这中间有内容写入，则将所有的内容写入文件
                                Task.Delay(3 * 1000).Wait();
                            }
                        }, fileName, TaskCreationOptions.LongRunning);

                        csvSetDict[fileName].CSVTask.Start();
                    }
                }
            }

            // The line is queued only after the entry exists. The writer task picks it up on its
            // next pass, so it can take up to about three seconds to reach the file.
            csvSetDict[fileName].CSVData.Enqueue(data);
        }
        #endregion
    }
}
