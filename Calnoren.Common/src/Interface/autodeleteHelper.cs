/*
 * Runs scheduled folder cleanup for a list of AutoDeleteSetOption entries through one shared
 * instance. Start launches a background loop that first runs options flagged for startup, then
 * checks each option's triggers every 10 seconds. DeleteWork runs on the thread pool. It removes
 * the oldest subfolders until the count limit holds, then empties Folder until it fits the size
 * limit, moving files to DestinationFolder when one is set. SetBusy and Close are checked between
 * files.
 */
using Calnoren.Common.Helper;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Calnoren.Common.Interface
{
    public class AutoDeleteHelper
    {
        private static object _instanceLock = new object();

        private static AutoDeleteHelper? instance = null;

        /// <summary>
        /// Created lazily with double-checked locking. SetDeleteOption later swaps in a fresh
        /// instance, so a reference read before the swap still points to the stopped one.
        /// </summary>
        public static AutoDeleteHelper Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (_instanceLock)
                    {
                        if (instance == null)
                        {
                            instance = new AutoDeleteHelper();
                        }
                    }
                }
                return instance;
            }
        }
        public List<AutoDeleteSetOption>? DeleteOptions { get; set; }
        /// <summary>
        /// While busy, DeleteWork does nothing.
        /// </summary>
        private bool isBusy = false;
        private volatile bool _isStarted = false;
        private int _checkInterval = 10;
        public AutoDeleteHelper()
        {

        }
        public void SetDeleteOption(IAutoDeleteSet set)
        {
            // This stops the current shared instance, not necessarily this one, and replaces it
            // with a new, unstarted instance holding the new options. Start must be called on
            // Instance again to resume.
            AutoDeleteHelper.Instance.SetBusy(false);
            AutoDeleteHelper.Instance.Close();
            instance = new AutoDeleteHelper();
            instance.DeleteOptions = set.DeleteOptions;
        }
        public void SetBusy(bool _isBusy)
        {
            isBusy = _isBusy;
        }
        public void Close()
        {
            _isStarted = false;
        }
        public async void Start()
        {
            if (_isStarted) return;
            _isStarted = true;
            await Task.Run(() =>
            {
                // DeleteOptions must be set, normally through SetDeleteOption, before Start is
                // called.
                DeleteOptions!.ForEach(d =>
                {
                    if (d.IsDeleteWhenStart)
                    {
                        DeleteWork(d);
                    }
                });
                do
                {
                    // Each pass waits one 10-second tick, so Close takes effect within about that
                    // long.
                    Task.Delay(_checkInterval * 1000).Wait();
                    if (_isStarted)
                    {
                        DeleteOptions!.ForEach(d =>
                        {
                            Interlocked.Increment(ref d._checkIntervalFlag);
                            if (!d.IsweekDelete)
                            {
                                // Fixed-time example: a FixedDeleteTime of 02:00 matches any tick
                                // between 01:59:40 and 02:00:20, because the tolerance is two
                                // ticks of 10 seconds.
                                if ((d.CheckDeleteInterval > 0 && d._checkIntervalFlag % (d.CheckDeleteInterval * 6) == 0) ||
                        (d.IsEnableFixedTimeDelete && Math.Abs((DateTime.Now.TimeOfDay - d.FixedDeleteTime).TotalSeconds) < (_checkInterval * 2)))
                                {
                                    DeleteWork(d);
                                }
                            }
                            else
                            {
                                // Weekly mode applies the same two triggers only on the chosen
                                // weekday, while the counter keeps advancing on other days.
                                if (DateTime.Now.DayOfWeek == d.DayOfWeekZip)
                                {
                                    if ((d.CheckDeleteInterval > 0 && d._checkIntervalFlag % (d.CheckDeleteInterval * 6) == 0) ||
                        (d.IsEnableFixedTimeDelete && Math.Abs((DateTime.Now.TimeOfDay - d.FixedDeleteTime).TotalSeconds) < (_checkInterval * 2)))
                                    {
                                        DeleteWork(d);
                                    }
                                }
                            }
                        });
                    }
                } while (_isStarted);
            });
        }
        private async void DeleteWork(AutoDeleteSetOption deleteOption)
        {
            // While paused or stopped, the trigger is skipped, not queued for later.
            if (isBusy || !_isStarted)
                return;

            // Only the caller that moves the flag from 0 to 1 proceeds; a trigger arriving while
            // this option is already running returns here.
            if (Interlocked.CompareExchange(ref deleteOption._isDeleting, 1, 0) == 1)
                return;
            await Task.Run(() =>
            {
                lock (deleteOption._lockObj)
                {
                    try
                    {
                        // Folder must be set. A missing folder ends the run quietly, and the
                        // finally block still clears the flags.
                        DirectoryInfo baseDi = new DirectoryInfo(deleteOption.Folder!);
                        if (!baseDi.Exists)
                        {
                            return;
                        }
                        if (!string.IsNullOrWhiteSpace(deleteOption.DestinationFolder) && !Directory.Exists(deleteOption.DestinationFolder))
                        {
                            Directory.CreateDirectory(deleteOption.DestinationFolder);
                        }
                        List<DirectoryInfo> directoryInfos = new List<DirectoryInfo>();
                        if (deleteOption.FolderNumLimit > 0)
                        {
                            do
                            {
                                // Folders are re-listed on every pass so the count reflects the
                                // deletion just made. Entries from Folder and Folder2 are merged
                                // oldest first. For example, with a limit of 3 and 5 folders, two
                                // passes each remove the oldest one.
                                directoryInfos = baseDi.GetDirectories().OrderBy(u => u.LastWriteTime).ToList();

                                if (!string.IsNullOrEmpty(deleteOption.Folder2))
                                {
                                    var baseDi2 = new DirectoryInfo(deleteOption.Folder2);
                                    if (baseDi2.Exists)
                                    {
                                        directoryInfos.AddRange(baseDi2.GetDirectories().OrderBy(u => u.LastWriteTime).ToList());
                                        directoryInfos = directoryInfos.OrderBy(u => u.LastWriteTime).ToList();
                                    }
                                }
                                if (directoryInfos.Count > deleteOption.FolderNumLimit)
                                {
                                    // The oldest folder is removed against baseDi even when it
                                    // lives under Folder2; its move path is worked out from
                                    // whichever of Folder or Folder2 holds it.
                                    if (!DeleteFolderContent(deleteOption, baseDi, directoryInfos[0])) return;
                                }
                            } while (directoryInfos.Count > deleteOption.FolderNumLimit);
                        }

                        if (deleteOption.FolderSizeLimit > 0)
                        {
                            // Only Folder is measured and trimmed for size; Folder2 takes part in
                            // the count limit alone. Files go in the order the file system lists
                            // them, not by age.
                            DeleteFolderContent(deleteOption, baseDi, baseDi, deleteOption.FolderSizeLimit);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any IO failure ends this run and is logged together with the folder
                        // path.
                        CommonLogger.LogAsync(DateTime.Now, EnumHelper.LogLevel.Error, deleteOption.Folder + "自动删除异常，" + ExceptionHelper.GetExceptionMessage(ex));
                    }
                    finally
                    {
                        deleteOption._isDeleting = 0;
                        // Resetting the counter makes the next interval run count from the end of
                        // this one.
                        deleteOption._checkIntervalFlag = 0;
                    }
                }
            });

        }
        /// <summary>
        /// Recursively moves or deletes the files of deleteDir and its subfolders, then removes
        /// deleteDir once it is empty. It returns false only when paused or stopped, which callers
        /// use to abort. With sizeLimit above 0, all of baseDir is measured before and after this
        /// folder's own files. Example: with a 100 MB limit and 150 MB in total, removing 60 MB of
        /// top-level files leaves 90 MB, so the subfolders are left alone.
        /// </summary>
        private bool DeleteFolderContent(AutoDeleteSetOption deleteOption, DirectoryInfo baseDir, DirectoryInfo deleteDir, int sizeLimit = 0)
        {
            if (isBusy || !_isStarted)
                return false;

            if (sizeLimit > 0)
            {
                int folderSize = GetFolderSize(baseDir);
                if (folderSize <= sizeLimit)
                {
                    return true;
                }
            }
            DirectoryInfo? moveDir = null;
            if (!string.IsNullOrWhiteSpace(deleteOption.DestinationFolder))
            {
                // The Folder (or Folder2) prefix is swapped for DestinationFolder, so the relative
                // structure is kept. This relies on the path text containing that folder exactly.
                string sourceRoot = deleteDir.FullName.Contains(deleteOption.Folder!) || string.IsNullOrEmpty(deleteOption.Folder2) ? deleteOption.Folder! : deleteOption.Folder2;
                moveDir = new DirectoryInfo(deleteDir.FullName.Replace(sourceRoot, deleteOption.DestinationFolder));
                if (!moveDir.Exists)
                {
                    moveDir.Create();
                }
            }

            // Only this folder's own files are handled here; subfolders go through the recursion
            // below.
            string[] files = Directory.GetFiles(deleteDir.FullName);
            for (int i = 0; i < files.Length; i++)
            {
                // Checked for each file, so a pause or Close stops the work partway through a
                // folder.
                if (isBusy || !_isStarted)
                    return false;
                if (moveDir != null)
                {
                    // The destination mirrors the source path under moveDir. An existing file
                    // there is deleted first because File.Move refuses to overwrite.
                    var destFile = files[i].Replace(deleteDir.FullName, moveDir.FullName);
                    if (File.Exists(destFile)) File.Delete(destFile);
                    File.Move(files[i], destFile);
                }
                else
                {
                    File.Delete(files[i]);
                }

            }
            if (sizeLimit > 0)
            {
                int folderSize = GetFolderSize(baseDir);
                if (folderSize <= sizeLimit)
                {
                    return true;
                }
            }
            // A false result from any subfolder aborts the remaining ones.
            var dirs = Directory.GetDirectories(deleteDir.FullName, "*", SearchOption.TopDirectoryOnly);
            for (int i = 0; i < dirs.Length; i++)
            {
                if (!DeleteFolderContent(deleteOption, baseDir, new DirectoryInfo(dirs[i]), sizeLimit)) return false;
            }

            // Directory.Delete without recursion needs an empty folder, so the folder is removed
            // only when nothing is left in it.
            if (Directory.GetFiles(deleteDir.FullName).Length == 0 && Directory.GetDirectories(deleteDir.FullName, "*", SearchOption.TopDirectoryOnly).Length == 0)
                Directory.Delete(deleteDir.FullName);


            return true;
        }
        private int GetFolderSize(DirectoryInfo baseDir)
        {
            // Bytes are summed first and rounded down to whole MB once at the end.
            return (int)(GetFolderBytes(baseDir) / 1024 / 1024);
        }
        private long GetFolderBytes(DirectoryInfo baseDir)
        {
            long totalSize = 0;

            totalSize += Directory.GetFiles(baseDir.FullName).Sum(u =>
            {
                FileInfo fi = new FileInfo(u);
                return fi.Length;
            });
            var dirs = Directory.GetDirectories(baseDir.FullName, "*", SearchOption.TopDirectoryOnly).ToList();
            dirs.ForEach(u =>
            {
                totalSize += GetFolderBytes(new DirectoryInfo(u));
            });
            return totalSize;
        }
    }
}
