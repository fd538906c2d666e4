/*
 * Keeps the application's settings as one static SettingInfo, loaded from Setting.json in the
 * program folder and written back as UTF-8 JSON. The static constructor reads the file on first
 * use, or creates it with defaults when it is missing. After that, each setter changes the
 * in-memory object and calls SaveSettingInfo, which rewrites the whole file under a lock. The
 * getters build ordered lists from the settings: the default product or process goes to the front,
 * and process codes are filtered against the codes ProcessFactory reports.
 */
using Calnoren.Common.Factory;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Calnoren.Common.Helper
{
    /// <summary>
    /// 设置参数的相关操作
    /// </summary>
    public static class SettingHelper
    {
        private const string SETTINGFILE = "Setting.json";
        /// <summary>
        /// 设置参数
        /// </summary>
        public static SettingInfo SettingInfo;
        /// <summary>
        /// 设置参数路径
        /// </summary>
        private static string SettingPath;

        /// <summary>
        /// Runs once before any member is used. _saveLock is assigned here, ahead of the
        /// SaveSettingInfo call for a missing file, because the field has no initializer.
        /// </summary>
        static SettingHelper()
        {
            SettingInfo = null;
            SettingPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, SETTINGFILE);
            _saveLock = new object();
            //读取配置参数
            if (File.Exists(SettingPath))
            {
                // Read as UTF-8, the same encoding SaveSettingInfo writes.
                using (StreamReader sr = new StreamReader(SettingPath, Encoding.UTF8))
                {
                    var read = sr.ReadToEnd();
                    // Bad JSON throws from the static constructor, which makes SettingHelper
                    // unusable. An empty file or the literal JSON "null" gives default settings.
                    SettingInfo = JsonConvert.DeserializeObject<SettingInfo>(read) ?? new SettingInfo();
                }
            }
            else
            {
                SettingInfo = new SettingInfo();
                // Creates the file with default values, so the next start takes the read branch.
                SaveSettingInfo();
            }
        }


        /// <summary>
        /// 获取产品型号
        /// </summary>
        /// <returns></returns>
        public static List<string> GetProductionCodes()
        {
            // An empty product list gets a "Default" entry; this change stays in memory until
            // something saves.
            if (SettingInfo.ProductionCodes.Count == 0)
            {
                SettingInfo.ProductionCodes.Add("Default");
            }
            if (!string.IsNullOrWhiteSpace(SettingInfo.DefaultProduction))
            {
                // Example: codes [A, B, C] with default C become [C, A, B]. The stored list itself
                // is reordered and returned, so callers share it and can change it.
                if (SettingInfo.ProductionCodes.Contains(SettingInfo.DefaultProduction))
                {
                    SettingInfo.ProductionCodes.Remove(SettingInfo.DefaultProduction);
                    SettingInfo.ProductionCodes.Insert(0, SettingInfo.DefaultProduction);
                }
            }
            return SettingInfo.ProductionCodes;
        }

        /// <summary>
        /// 获取检测流程
        /// </summary>
        /// <returns></returns>
        public static List<string> GetProcessCodes()
        {
            // The codes known to the factory are the base set; the list from settings only narrows
            // and orders them.
            var list = ProcessFactory.GetProcessCodes();
            if (!string.IsNullOrWhiteSpace(SettingInfo.DefaultProcess))
            {
                // Moves the default process to the front of the stored list, in memory only, so it
                // also comes first after the intersection below.
                if (SettingInfo.ProcessCodes.Contains(SettingInfo.DefaultProcess))
                {
                    SettingInfo.ProcessCodes.Remove(SettingInfo.DefaultProcess);
                    SettingInfo.ProcessCodes.Insert(0, SettingInfo.DefaultProcess);
                }
            }
            var settingCodes = new List<string>(SettingInfo.ProcessCodes);
            List<string> final = new List<string>();
            if (settingCodes.Count > 0)
            {
                // Intersect keeps the settings order and drops duplicates and codes the factory
                // does not know. Example: settings [P2, P1, X] with factory [P1, P2] gives [P2,
                // P1].
                final = settingCodes.Intersect(list).ToList();
            }
            else
            {
                // With no codes in settings, final is the same list object the factory returned,
                // so the RemoveAll below acts on that object.
                final = list;
            }
            if (final.Count > 1)
            {
                // Empty codes are dropped only when more than one entry is present, so a list
                // holding just "" keeps it.
                final.RemoveAll(u => u == "");
            }
            return final;
        }

        /// <summary>
        /// 添加新的产品型号
        /// </summary>
        /// <param name="code"></param>
        public static void AddNewProductionCode(string code)
        {
            // A code already present is not added twice, but the settings are saved either way.
            if (!SettingInfo.ProductionCodes.Contains(code))
            {
                SettingInfo.ProductionCodes.Add(code);
            }
            SaveSettingInfo();
        }

        /// <summary>
        /// 获取配置文件夹路径
        /// </summary>
        /// <returns></returns>
        public static string GetConfigFilePath()
        {
            return SettingInfo.ConfigPath;
        }

        /// <summary>
        /// 获取程序Icon
        /// </summary>
        /// <returns></returns>
        public static string GetProgramIcon()
        {
            var iconPath = SettingInfo.IconPath;
            // Falls back to Logo.ico in the program folder when the configured path is blank,
            // missing or not an ".ico" file. The extension check is case-sensitive, so ".ICO" also
            // falls back.
            if (string.IsNullOrWhiteSpace(iconPath) || !File.Exists(iconPath))
            {
                iconPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logo.ico");
            }
            else
            {
                if (Path.GetExtension(iconPath) != ".ico")
                {
                    iconPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logo.ico");
                }
            }
            if (!File.Exists(iconPath))
            {
                // An empty string means neither the configured icon nor the fallback exists.
                iconPath = "";
            }
            return iconPath;

        }

        /// <summary>
        /// 设置默认流程
        /// </summary>
        /// <param name="processCode"></param>
        public static void SetDefaultProcess(string processCode)
        {
            SettingInfo.DefaultProcess = processCode;
            SaveSettingInfo();
        }
        /// <summary>
        /// 设置默认产品型号
        /// </summary>
        /// <param name="productionCode"></param>
        public static void SetDefaultProduction(string productionCode)
        {
            SettingInfo.DefaultProduction = productionCode;
            SaveSettingInfo();
        }
        /// <summary>
        /// 设置默认
        /// </summary>
        /// <param name="processCode"></param>
        /// <param name="productionCode"></param>
        public static void SetDefault(string processCode, string productionCode)
        {
            // Both defaults change before a single save.
            SettingInfo.DefaultProcess = processCode;
            SettingInfo.DefaultProduction = productionCode;
            SaveSettingInfo();
        }



        static object _saveLock;

        /// <summary>
        /// 保存参数对象
        /// </summary>
        public static void SaveSettingInfo()
        {
            //序列化
            string json = JsonConvert.SerializeObject(SettingInfo);
            // Serialization happens before the lock; the lock only keeps two saves from writing
            // the file at once, and the last one to write wins.
            lock (_saveLock)
            {
                //创建或保存
                using (StreamWriter sw = new StreamWriter(SettingPath, false, Encoding.UTF8))
                {
                    // The writer was opened with append set to false, so each save replaces the
                    // whole file.
                    sw.Write(json);
                    sw.Flush();
                    sw.Close();
                }
            }

        }
    }

    /// <summary>
    /// 设置参数对象
    /// </summary>
    public class SettingInfo
    {
        /// <summary>
        /// 默认生产流程
        /// </summary>
        public string DefaultProcess { get; set; }
        /// <summary>
        /// 默认产品型号
        /// </summary>
        public string DefaultProduction { get; set; }
        /// <summary>
        /// 配置文件所在文件夹
        /// </summary>
        public string ConfigPath { get; set; }
        /// <summary>
        /// 软件图标文件路径
        /// </summary>
        public string IconPath { get; set; }

        /// <summary>
        /// 软件名称
        /// </summary>
        public string ProgramName { get; set; } = "检测平台";

        /// <summary>
        /// 可选的生产流程
        /// </summary>
        public List<string> ProcessCodes { get; set; } = new List<string>();
        /// <summary>
        /// 可选的产品型号
        /// </summary>
        public List<string> ProductionCodes { get; set; } = new List<string>();

        /// <summary>
        /// 是否最小化模式关闭
        /// </summary>
        public bool IsMinimumWhenClose { get; set; } = false;

        /// <summary>
        /// 语言环境
        /// </summary>
        public string CurLanguage { get; set; } = "zh-CN";

        /// <summary>
        /// 工作指示灯大小
        /// </summary>
        public int ProductLightSize { get; set; } = 25;

        /// <summary>
        /// 是否显示标题
        /// </summary>
        public bool IsShowTitle { get; set; } = false;

        /// <summary>
        /// 最小线程池数量
        /// </summary>
        public int MinThreads { get; set; } = 100;
    }
}
