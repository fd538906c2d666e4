/*
 * Hosts a menu page that is given a process and raises events for log messages and for waiting-bar
 * state. DownloadProcess stores the process and runs OnProcessUpdated on the UI thread. OnLoad
 * runs the base load and logs any error it throws, then calls OnCustomizedLoad. It then waits 300
 * ms and signals LoadDoneHandle, so another thread can wait until loading is done.
 * GetPersistenceParam saves the dock layout under the menu code from the subclass's
 * MenuNodeAttribute. Dispose calls the customized hook and detaches Current_OnLoginStatusChanged
 * from LoginSession.Current.
 */
using Calnoren.Common.Helper;
using Calnoren.Common.Interface;
using Calnoren.Common.Model;
using System;
using System.ComponentModel;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace Calnoren.UI.Model.Winform
{
    public class MenuFormBase : System.Windows.Forms.UserControl, IMenuNode, IProcessObserver, ILogOutput, IDockPersistence, IRefreshUIByTimer, IRefreshUILanguage
    {
        /// <summary>
        /// Each instance gets a new GUID string unless a caller assigns one.
        /// </summary>
        public string Id { get; set; } = Guid.NewGuid().ToString();

        public string MenuCode { get; set; }

        /// <summary>
        /// Being an AutoResetEvent, one Set releases a single waiting thread and then resets. So
        /// only one waiter passes per load.
        /// </summary>
        public AutoResetEvent LoadDoneHandle = new AutoResetEvent(false);

        public virtual IDockPersistenceParam PersistenceParam { get; set; } = new DockPersistenceParamBase();

        public IProcess Process { get; set; } = null;

        public System.Action<string, IProcess> OnUploadProcess { get; set; }

        public event System.Action<LogMsg> OnLogMsgOutput;
        public event Action<bool, int, string> OnShowWaitingBar;

        public MenuFormBase()
        {
            InitializeComponent();
        }

        public void OnClickAction()
        {
        }

        //工艺更新
        public virtual void OnProcessUpdated()
        {
        }

        //下载工艺
        public virtual void DownloadProcess(IProcess process)
        {
            if (process == null) { return; }
            Process = process;

            // From another thread Invoke runs the update on the UI thread and blocks the caller
            // until it ends; before the handle exists the update runs here.
            if (InvokeRequired)
                Invoke(new Action(() => { OnProcessUpdated(); }));
            else
                OnProcessUpdated();
        }

        //日志显示
        public virtual void LogDisplay(LogMsg msg)
        {
        }

        protected virtual void LogAsync(LogMsg msg)
        {
            OnLogMsgOutput?.Invoke(msg);
        }
        /// <summary>
        /// Wraps the time, level and text in a LogMsg and sends it through the single-message
        /// overload. The text defaults to empty.
        /// </summary>
        protected virtual void LogAsync(DateTime dt, EnumHelper.LogLevel logLevel, string msg = "")
        {
            LogAsync(new LogMsg(dt, logLevel, msg));
        }

        public virtual void RefreshUIIn100()
        {
        }

        protected override void OnLoad(EventArgs e)
        {
            try
            {
                base.OnLoad(e);
            }
            catch (Exception ex)
            {
                // Exceptions from base.OnLoad, including Load event handlers, are logged instead
                // of passed on, so the customized load still runs.
                LogAsync(DateTime.Now, EnumHelper.LogLevel.Error, MenuCode + "载入异常，" + ExceptionHelper.GetExceptionMessage(ex));
            }
            OnCustomizedLoad();
            // This blocks the UI thread for 300 ms. LoadDoneHandle is set even if the base load
            // failed.
            Task.Delay(300).Wait();
            LoadDoneHandle.Set();
        }

        public virtual void OnCustomizedLoad()
        {
        }
        public virtual void OnCustomizedDispose()
        {
        }
        protected override void Dispose(bool disposing)
        {
            OnCustomizedDispose();
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
            // Removes this control's handler from the current login session, so the session stops
            // calling a disposed control.
            LoginSession.Current.OnLoginStatusChanged -= Current_OnLoginStatusChanged;
        }

        public virtual void Current_OnLoginStatusChanged()
        {

        }

        public void ShowWaitingBar(bool isShowWaitingBar, int progressValue = -1, string displayText = "")
        {
            // The defaults, -1 progress and empty text, are passed on unchanged. With no
            // subscribers the call does nothing.
            OnShowWaitingBar?.Invoke(isShowWaitingBar, progressValue, displayText);
        }

        public virtual IDockPersistenceParam GetPersistenceParam()
        {
            var menuNodeAttribute = GetType().GetCustomAttribute<MenuNodeAttribute>();
            // Without a MenuNodeAttribute on the subclass, Id becomes null and Name comes from
            // ResourceHelper.GetString(null).
            PersistenceParam.Id = menuNodeAttribute?.MenuCode;
            PersistenceParam.Name = ResourceHelper.GetString(menuNodeAttribute?.MenuCode);
            PersistenceParam.DockPersistenceType = DockPersistenceType.MenuForm;
            return PersistenceParam;
        }

        public virtual void ApplyPersistenceSet()
        {

        }

        public virtual void RefreshUILanguage()
        {
        }

        #region 组件设计器生成的代码

        private System.ComponentModel.IContainer components = null;

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // MenuFormBase
            // 
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            DoubleBuffered = true;
            Font = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.World);
            Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            Name = "MenuFormBase";
            Size = new System.Drawing.Size(474, 344);
            ResumeLayout(false);
        }

        #endregion
    }
}
