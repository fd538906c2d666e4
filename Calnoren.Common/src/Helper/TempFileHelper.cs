/*
 * Reads and writes whole text files in UTF-8, making calls for the same file name wait for each
 * other within this process; errors come back as false plus a message instead of exceptions.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Text;

namespace Calnoren.Common.Helper
{
    public static class TempFileHelper
    {
        /// <summary>
        /// One lock object per exact fileName string, kept for the life of the process; two
        /// spellings of one path, such as relative and absolute, get separate locks.
        /// </summary>
        private static ConcurrentDictionary<string, object> _fileLockDict = new ConcurrentDictionary<string, object>();
        public static bool WriteTempFile(string fileName, string fileData, out string msg, bool isAppend = false)
        {
            msg = "";
            object lockObj = _fileLockDict.GetOrAdd(fileName, k => new object());
            lock (lockObj)
            {
                try
                {
                    // isAppend false overwrites the file and true adds to its end; a failure
                    // returns false with the message in msg.
                    using (StreamWriter writer = new StreamWriter(fileName, isAppend, Encoding.UTF8))
                    {
                        writer.Write(fileData);
                        writer.Flush();
                        writer.Close();
                    }
                }
                catch (Exception ex)
                {
                    msg = ExceptionHelper.GetExceptionMessage(ex);
                    return false;
                }
            }

            return true;
        }

        public static bool ReadTempFile(string fileName, out string data)
        {
            data = "";
            object lockObj = _fileLockDict.GetOrAdd(fileName, k => new object());
            lock (lockObj)
            {
                try
                {
                    // A missing file returns false with a message in data, so data holds either
                    // the content or an error text depending on the return value.
                    if (!File.Exists(fileName))
                    {
                        data = $"{fileName}文件不存在";
                        return false;
                    }
                    using (StreamReader reader = new StreamReader(fileName, Encoding.UTF8))
                    {
                        data = reader.ReadToEnd();
                    }
                }
                catch (Exception ex)
                {
                    data = ExceptionHelper.GetExceptionMessage(ex);
                    return false;
                }
            }
            return true;

        }

    }
}
