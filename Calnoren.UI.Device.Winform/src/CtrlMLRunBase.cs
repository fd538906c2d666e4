/*
 * Run control for a machine learning device. It fills a combo box with the device's detection
 * configs and shows each detection display event as an image with defect shapes on a canvas. It
 * also runs offline detection on an image picked in a dialog. Detection runs on a worker thread
 * with the offline button disabled. The result summary or exception text is posted back to the UI
 * thread, which re-enables the button.
 */
using Calnoren.Common.Base;
using Calnoren.Common.Helper;
using Calnoren.Common.Interface;
using Calnoren.Common.Model;
using Calnoren.UI.Model.Winform;
using Calnoren.UI.Model.Winform.Dialog;
using HalconDotNet;

namespace Calnoren.UI.Device.Winform
{
    /// <summary>
    /// 深度学习运行控件：选择检测配置和离线图片运行检测，画布显示检测输出的图片和缺陷（OnDetectionDisplay）
    /// </summary>
    public class CtrlMLRunBase : DeviceRunFrmBase
    {
        /// <summary>
        /// 控件关联的深度学习设备
        /// </summary>
        protected MachineLearningBase ML => Device as MachineLearningBase;

        public CtrlMLRunBase(IDevice device) : base(device)
        {
            InitializeComponent();
            // Items are DetectionConfig objects shown by their Name; the first is preselected when
            // any exist.
            cboDetection.DisplayMember = "Name";
            cboDetection.Items.AddRange(ML.IConfig.DetectionConfigs.ToArray());
            if (cboDetection.Items.Count > 0) cboDetection.SelectedIndex = 0;
            ML.OnDetectionDisplay += ML_OnDetectionDisplay;
        }

        /// <summary>
        /// 在检测线程上拷贝显示图片，再交给界面线程显示图片和缺陷；控件尚无窗口句柄时略过
        /// </summary>
        private void ML_OnDetectionDisplay(string detectId, List<DetectResult> results, string imageId, Bitmap image, List<string> pids, List<IShapeElement> defects, string imageInfo)
        {
            if (!IsHandleCreated)
                return;
            Bitmap copy = new Bitmap(image);
            if (InvokeRequired)
                BeginInvoke(new Action(() => ShowResult(copy, defects)));
            else
                ShowResult(copy, defects);
        }

        private void ShowResult(Bitmap image, List<IShapeElement> defects)
        {
            canvas.DisposeImage();
            canvas.Elements.Clear();
            // Old shapes are cleared so only the current result's defects are drawn over the new
            // image.
            defects.ForEach(canvas.Elements.Add);
            canvas.LoadImage(image);
        }

        /// <summary>
        /// 选择离线图片，再用所选检测配置检测
        /// </summary>
        private void btnOffline_Click(object sender, EventArgs e)
        {
            using var frm = new OfflineImageFrm();
            if (frm.ShowDialog(this) == DialogResult.OK)
            {
                Detect(frm.HImg);
            }
        }

        /// <summary>
        /// 在后台线程检测（检测内部等待的任务不能回到被占住的界面线程），再在界面线程提示每个产品的结果
        /// </summary>
        private void Detect(HImage image)
        {
            // Read on the UI thread before the worker starts; with no selection the id is null.
            string detectionId = (cboDetection.SelectedItem as DetectionConfig)?.Id;
            btnOffline.Enabled = false;
            Task.Run(() =>
            {
                string message;
                try
                {
                    var results = ML.RunMLDetectionSync(new ImageSet { HImage = image }, detectionId: detectionId, isDisposeImage: true);
                    // A null result list yields an empty message; two results give "name state;
                    // name state".
                    message = string.Join("; ", (results ?? new List<DetectResult>()).Select(r => $"{r.DetectionName} {r.ResultState}"));
                }
                catch (Exception ex)
                {
                    message = ExceptionHelper.GetExceptionMessage(ex);
                }
                // Posted back on both the success and the exception path, so the button is
                // re-enabled either way.
                BeginInvoke(new Action(() =>
                {
                    lblMessage.Text = message;
                    btnOffline.Enabled = true;
                }));
            });
        }

        public override void OnCustomizedDispose()
        {
            // Detaches the display handler so a disposed control no longer receives results.
            ML.OnDetectionDisplay -= ML_OnDetectionDisplay;
        }

        #region 组件设计器生成的代码

        private void InitializeComponent()
        {
            flpButtons = new FlowLayoutPanel();
            cboDetection = new ComboBox();
            btnOffline = new Button();
            lblMessage = new Label();
            canvas = new CanvasImage();
            SuspendLayout();
            // 
            // flpButtons
            // 
            flpButtons.AutoSize = true;
            flpButtons.Dock = DockStyle.Top;
            flpButtons.Controls.AddRange(new Control[] { cboDetection, btnOffline, lblMessage });
            cboDetection.DropDownStyle = ComboBoxStyle.DropDownList;
            btnOffline.Text = "离线检测";
            btnOffline.Click += btnOffline_Click;
            lblMessage.AutoSize = true;
            lblMessage.Margin = new Padding(3, 8, 0, 0);
            // 
            // canvas
            // 
            canvas.Dock = DockStyle.Fill;
            // 
            // CtrlMLRunBase
            // 
            Controls.Add(canvas);
            Controls.Add(flpButtons);
            Name = "CtrlMLRunBase";
            Size = new Size(640, 480);
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion

        private FlowLayoutPanel flpButtons;
        private ComboBox cboDetection;
        private Button btnOffline;
        private Label lblMessage;
        private CanvasImage canvas;
    }
}
