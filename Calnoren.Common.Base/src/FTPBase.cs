/*
 * Defines the contract for FTP devices: derived drivers implement file and folder upload, download
 * and delete. The base lifecycle only logs initialisation, start and stop through CommonLogger and
 * does nothing on pause and resume. The companion config holds login and server settings, and
 * FTPOperateConfigBase adds nothing to OperationConfigBase.
 */
using Calnoren.Common.Helper;
using Calnoren.Common.Model;

namespace Calnoren.Common.Base
{
    public abstract class FTPBase : DeviceBase
    {
        /// <summary>
        /// 上传文件
        /// </summary>
        /// <param name="filepath">文件绝对路径</param>
        /// <param name="ftppath">FTP路径 倒数第二层文件夹为单机Number 最后一层文件夹为时间编号</param>
        public abstract void UploadFile(string filepath, string ftppath);

        /// <summary>
        /// 下载文件
        /// </summary>
        /// <param name="filepath">文件绝对路径</param>
        /// <param name="ftppath">FTP路径  倒数第二层文件夹为单机Number 最后一层文件夹为时间编号</param>
        public abstract void DownloadFile(string filepath, string ftppath);

        /// <summary>
        /// 删除文件
        /// </summary>
        /// <param name="ftpfilepath">FTP路径 倒数第二层文件夹为单机Number 最后一层文件夹为时间编号</param>
        public abstract void DeleteFile(string ftpfilepath);

        /// <summary>
        /// 上传文件夹
        /// </summary>
        /// <param name="folderpath">文件夹路径</param>
        /// <param name="ftpfolderpath">FTP路径 倒数第二层文件夹为单机Number 最后一层文件夹为时间编号</param>
        public abstract void UploadFolder(string folderpath, string ftpfolderpath);

        /// <summary>
        /// 下载文件夹
        /// </summary>
        /// <param name="folderpath">文件夹路径</param>
        /// <param name="ftpfolderpath">FTP路径  倒数第二层文件夹为单机Number 最后一层文件夹为时间编号</param>
        public abstract void DownloadFolder(string folderpath, string ftpfolderpath);

        /// <summary>
        /// 删除文件夹
        /// </summary>
        /// <param name="ftpfolderpath">FTP路径  倒数第二层文件夹为单机Number 最后一层文件夹为时间编号</param>
        public abstract void DeleteFolder(string ftpfolderpath);


        /// <summary>
        /// This is null when InitialConfig is not an FTPInitialConfigBase; Init, Start and Stop all
        /// read IConfig.Name, so they require that config type. It is virtual so a driver can
        /// supply the config another way.
        /// </summary>
        protected virtual FTPInitialConfigBase IConfig => InitialConfig as FTPInitialConfigBase;

        protected override void Init()
        { 
            CommonLogger.LogAsync(Helper.EnumHelper.LogLevel.Information, IConfig.Name + ",初始化成功");
        }

        /// <summary>
        /// Pause and Resume do nothing at this level and write no log entry.
        /// </summary>
        protected override void Pause()
        { 
        }

        protected override void Resume()
        { 
        }

        protected override void Start()
        {
            CommonLogger.LogAsync(Helper.EnumHelper.LogLevel.Information, IConfig.Name + ",启动成功");
        }

        protected override void Stop()
        {
            CommonLogger.LogAsync(Helper.EnumHelper.LogLevel.Information, IConfig.Name + ",关闭成功");
        }
    }

    /// <summary>
    /// Login and server settings edited in the property grid; ServerIP and ServerPort have fixed
    /// defaults, while both login fields start null.
    /// </summary>
    public class FTPInitialConfigBase : InitialConfigBase
    {

        [ResCategory("FTP设置")]
        [ResDescription("用户名")]
        [ResDisplayName("用户名")]
        public string LoginUser { get; set; }

        [ResCategory("FTP设置")]
        [ResDescription("密码")]
        [ResDisplayName("密码")]
        public string LoginPassword { get; set; }

        [ResCategory("FTP设置")]
        [ResDescription("服务器IP")]
        [ResDisplayName("服务器IP")]
        public string ServerIP { get; set; } = "203.0.113.10";

        [ResCategory("FTP设置")]
        [ResDescription("端口")]
        [ResDisplayName("端口")]
        public int ServerPort { get; set; } = 8078;
    }

    /// <summary>
    /// Empty operation config type for FTP devices; it adds no settings to OperationConfigBase.
    /// </summary>
    public class FTPOperateConfigBase : OperationConfigBase
    { 
    }
}
