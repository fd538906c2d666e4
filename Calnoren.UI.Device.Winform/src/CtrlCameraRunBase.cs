/*
 * Run control for a camera device. It copies each displayed image the camera raises onto a canvas,
 * and offers a snapshot button and a button toggling between single snapshot and continuous mode.
 * The image handler is attached in the constructor and detached in OnCustomizedDispose. Both
 * buttons run through RunCtrlHelper.Operate with the message label, then refresh the toggle
 * caption.
 */
using Calnoren.Common.Base;
using Calnoren.Common.Helper;
using Calnoren.Common.Interface;
using Calnoren.UI.Model.Winform;

namespace Calnoren.UI.Device.Winform
{
    /// <summary>
    /// 相机运行控件：画布显示相机输出的每张显示图片（OnShowImageOutput），拍照和连续采集按钮
    /// </summary>
    public class CtrlCameraRunBase : DeviceRunFrmBase
    {
        /// <summary>
        /// 控件关联的相机
        /// </summary>
        protected CameraBase Camera => Device as CameraBase;

        public CtrlCameraRunBase(IDevice device) : base(device)
        {
            InitializeComponent();
            Camera.OnShowImageOutput += Camera_OnShowImageOutput;
            ShowOpMode();
        }

        /// <summary>
        /// 在相机线程上拷贝显示图片（相机随后可能保存原图），再交给界面线程显示；
        /// 控件尚无窗口句柄（其页面还未显示）时没有界面线程可交，略过这一张
        /// </summary>
        private void Camera_OnShowImageOutput(IDevice device, IImageSet imageSet)
        {
            if (!IsHandleCreated)
                return;
            Bitmap image = new Bitmap(imageSet.ShowImage);
            // When raised on the UI thread the copy is shown directly; otherwise BeginInvoke
            // queues it without blocking the camera thread.
            if (InvokeRequired)
                BeginInvoke(new Action(() => ShowImage(image)));
            else
                ShowImage(image);
        }

        /// <summary>
        /// 换下上一张拷贝并显示新图
        /// </summary>
        private void ShowImage(Bitmap image)
        {
            // Disposes the previous copy before loading the next, so each replaced bitmap is
            // released.
            canvas.DisposeImage();
            canvas.LoadImage(image);
        }

        private void btnSnapshot_Click(object sender, EventArgs e)
        {
            RunCtrlHelper.Operate(lblMessage, () =>
            {
                Camera.Snapshot();
                return "";
            });
            ShowOpMode();
        }

        /// <summary>
        /// 在单次拍照和连续采集之间切换
        /// </summary>
        private void btnContinuous_Click(object sender, EventArgs e)
        {
            RunCtrlHelper.Operate(lblMessage, () =>
            {
                // ContinuousMode switches to SingleSnapShot; any other mode switches to
                // ContinuousMode.
                Camera.OpMode = Camera.OpMode == EnumHelper.CameraOpMode.ContinuousMode ? EnumHelper.CameraOpMode.SingleSnapShot : EnumHelper.CameraOpMode.ContinuousMode;
                return "";
            });
            ShowOpMode();
        }

        private void ShowOpMode()
        {
            btnContinuous.Text = Camera.OpMode == EnumHelper.CameraOpMode.ContinuousMode ? "停止连续" : "连续采集";
        }

        public override void OnCustomizedDispose()
        {
            // Detaches, so the camera no longer calls into a disposed control.
            Camera.OnShowImageOutput -= Camera_OnShowImageOutput;
        }

        #region 组件设计器生成的代码

        private void InitializeComponent()
        {
            flpButtons = new FlowLayoutPanel();
            btnSnapshot = new Button();
            btnContinuous = new Button();
            lblMessage = new Label();
            canvas = new CanvasImage();
            SuspendLayout();
            // 
            // flpButtons
            // 
            flpButtons.AutoSize = true;
            flpButtons.Dock = DockStyle.Top;
            flpButtons.Controls.AddRange(new Control[] { btnSnapshot, btnContinuous, lblMessage });
            btnSnapshot.Text = "拍照";
            btnSnapshot.Click += btnSnapshot_Click;
            btnContinuous.Width = 90;
            btnContinuous.Click += btnContinuous_Click;
            lblMessage.AutoSize = true;
            lblMessage.Margin = new Padding(3, 8, 0, 0);
            // 
            // canvas
            // 
            canvas.Dock = DockStyle.Fill;
            // 
            // CtrlCameraRunBase
            // 
            Controls.Add(canvas);
            Controls.Add(flpButtons);
            Name = "CtrlCameraRunBase";
            Size = new Size(640, 480);
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion

        private FlowLayoutPanel flpButtons;
        private Button btnSnapshot;
        private Button btnContinuous;
        private Label lblMessage;
        private CanvasImage canvas;
    }
}
