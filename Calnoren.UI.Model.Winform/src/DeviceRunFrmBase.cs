/*
 * Hosts a UI page bound to one device and lets subclasses fill it in. Subclasses report a new
 * child control to subscribers through OnNewUIUpdate by calling RunCtrlNewPage.
 * GetPersistenceParam stamps the shared PersistenceParam with the device's id and name, so Device
 * must be set first, either by the constructor or by UpdateDevice. The refresh, language,
 * persistence and dispose hooks are empty virtuals for subclasses to override.
 */
using Calnoren.Common.Interface;
using System;

namespace Calnoren.UI.Model.Winform
{
    public class DeviceRunFrmBase : System.Windows.Forms.UserControl, IRunCtrl, IDockPersistence, IRefreshUIByTimer, IRefreshUILanguage
    {
        public event System.Action<System.Windows.Forms.Control> OnNewUIUpdate;

        public virtual IDockPersistenceParam PersistenceParam { get; set; } = new DockPersistenceParamBase();

        public IDevice Device { get; set; }

        public DeviceRunFrmBase()
        {
            InitializeComponent();
        }
        public DeviceRunFrmBase(IDevice device)
        {
            InitializeComponent();
            Device = device;
        }

        protected override void Dispose(bool disposing)
        {
            // The subclass hook runs first, before the designer components and the base control
            // are torn down, and it runs whether or not disposing is true.
            OnCustomizedDispose();
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region 组件设计器生成的代码

        /// <summary> 
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// 设计器支持所需的方法 - 不要
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // DeviceRunFrmBase
            // 
            ClientSize = new System.Drawing.Size(284, 261);
            DoubleBuffered = true;
            Name = "DeviceRunFrmBase";
            ResumeLayout(false);
        }

        #endregion

        protected void RunCtrlNewPage(System.Windows.Forms.Control obj)
        {
            // When nothing has subscribed, the null-conditional makes this a no-op.
            OnNewUIUpdate?.Invoke(obj);
        }

        public void UpdateDevice(IDevice device)
        {
            Device = device;
        }

        public virtual IDockPersistenceParam GetPersistenceParam()
        {
            // This throws if no device was given through the constructor or UpdateDevice.
            PersistenceParam.Id = Device.Id;
            PersistenceParam.Name = Device.Name;
            PersistenceParam.DockPersistenceType = DockPersistenceType.DeviceForm;
            return PersistenceParam;
        }

        public virtual void ApplyPersistenceSet()
        {

        }

        public virtual void RefreshUIIn100()
        {
        }
        public virtual void RefreshUILanguage()
        {
        }

        public virtual void OnCustomizedDispose()
        {
        }
    }
}
