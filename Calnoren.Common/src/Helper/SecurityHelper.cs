/*
 * Keeps the program's authority settings in a JSON file beside the executable and exposes them
 * through a static AuthorityInfo instance. The static constructor runs before first use: it
 * deserializes the file if present, otherwise creates default settings and writes them out through
 * SaveSettingInfo. Each AuthoritySet carries a login type, password, item list and ten byte
 * buffers, and AuthorityInfo reports whether any set lists a given item. EncryptData turns a
 * string into a hyphenated MD5 hex digest.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Calnoren.Common.Helper
{
    public static class AuthorityHelper
    {
        /// <summary>
        /// 规定配置文件名
        /// </summary>
        private const string SETTINGFILE = "Authority.json";

        /// <summary>
        /// 程序设置
        /// </summary>
        public static AuthorityInfo AuthorityInfo = null;

        /// <summary>
        /// 程序设置文件路径
        /// </summary>
        private static string SettingPath;

        /// <summary>
        /// 保存文件锁
        /// </summary>
        private static object saveLock;

        static AuthorityHelper()
        {
            SettingPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, SETTINGFILE);
            saveLock = new object();
            if (File.Exists(SettingPath))
            {
                //优先读取本地配置文件
                using (StreamReader sr = new StreamReader(path: SettingPath, encoding: Encoding.UTF8))
                {
                    string json = sr.ReadToEnd();
                    AuthorityInfo = JsonConvert.DeserializeObject<AuthorityInfo>(json);
                }
            }
            else
            {
                AuthorityInfo = new AuthorityInfo();
                // The error text is discarded; a failed first save leaves the in-memory defaults
                // in use.
                SaveSettingInfo(out string eMsg);
            }
        }
        public static string EncryptData(string input)
        {
            // Each of the 16 hash bytes becomes two uppercase hex digits, joined by 15 hyphens
            // into a 47-character string.
            return string.Join("-", MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(input))
                .ToList().ConvertAll(new Converter<byte, string>(b => b.ToString("X2").ToUpper())));
        }

        /// <summary>
        /// 保存程序配置
        /// </summary>
        public static bool SaveSettingInfo(out string error)
        {
            error = "";
            try
            {
                // Serialization happens outside the lock; only the file write is serialized
                // between threads, and the file is overwritten rather than appended to.
                string json = JsonConvert.SerializeObject(AuthorityInfo);
                lock (saveLock)
                {
                    using (StreamWriter writer = new StreamWriter(SettingPath, false, Encoding.UTF8))
                    {
                        writer.Write(json);
                        writer.Flush();
                        writer.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                error = ExceptionHelper.GetExceptionMessage(ex);
                return false;
            }
            return true;
        }
    }

    public class AuthorityInfo
    {
        public bool IsItemAuthorizeControlled(string itemName)
        {
            // True when at least one set lists the item; an empty AuthoritySets gives false.
            return AuthoritySets.Any(u => u.AuthorizedItems.Contains(itemName));
        }

        public List<AuthoritySet> AuthoritySets { get; set; } = new List<AuthoritySet>();
    }

    public class AuthoritySet
    {
        public string LoginType { get; set; }

        public string Password { get; set; }

        /// <summary>
        /// Every new instance gets a fresh GUID; deserialization overwrites it when the stored JSON
        /// has an ID.
        /// </summary>
        public string ID { get; set; } = Guid.NewGuid().ToString();

        public bool IsDefaultAdmin { get; set; } = false;

        public List<string> AuthorizedItems { get; set; } = new List<string>();

        public int SessionTimeout { get; set; } = 30;

        /// <summary>
        /// Replace makes Json.NET assign a new list from the JSON instead of appending stored
        /// buffers to the ten empty defaults, which would otherwise leave twenty entries after a
        /// load.
        /// </summary>
        [JsonProperty(ObjectCreationHandling = ObjectCreationHandling.Replace)]
        public List<List<byte>> FingerBufs = new List<List<byte>>()
        {
            new List<byte>(),
            new List<byte>(),
            new List<byte>(),
            new List<byte>(),
            new List<byte>(),
            new List<byte>(),
            new List<byte>(),
            new List<byte>(),
            new List<byte>(),
            new List<byte>(),
        };
    }
}
