/*
 * A zoom-and-pan image viewer in which pbImage is resized and moved inside the control rather than
 * redrawn. Mouse handlers are attached on Load. Left-drag pans the image, the wheel zooms about
 * the cursor, a middle click resets the view through SetScreenSize, and double-clicks are
 * forwarded through OnImagePanelMouseDoubleClick. _isMoving and _curPoint carry drag state from
 * MouseDown through MouseMove to MouseUp.
 */
#region

using System.Drawing.Drawing2D;

#endregion

namespace Calnoren.UI.Model.Winform;

public partial class ImagePanel : UserControl
{
    // 记录上一次控件位置
    private Point _curPoint = new();

    private bool _isMoving = false;

    public ImagePanel()
    {
        InitializeComponent();
        // Because the handlers are hooked on Load, mouse input on the image has no effect before
        // the control has loaded.
        Load += (s, e) =>
        {
            pbImage.MouseDown += PbImage_MouseDown;
            pbImage.MouseUp += PbImage_MouseUp;
            pbImage.MouseMove += PbImage_MouseMove;
            pbImage.MouseWheel += PbImage_MouseWheel;
            pbImage.MouseDoubleClick += PbImage_MouseDoubleClick;
            MouseDown += ImagePanel_MouseDown;
        };
    }

    private void PbImage_MouseDoubleClick(object sender, MouseEventArgs e)
    {
        OnImagePanelMouseDoubleClick?.Invoke(sender, e);
    }


    public event Action<object, MouseEventArgs> OnImagePanelMouseDoubleClick;

    private void ImagePanel_MouseDown(object sender, MouseEventArgs e)
    {
        if (e.Button == MouseButtons.Middle)
            SetScreenSize();
    }

    private void PbImage_MouseWheel(object sender, MouseEventArgs e)
    {
        //定义：当前鼠标在控件中的坐标值
        //相对于控件左上角的坐标
        var currentX = e.Location.X;
        var currentY = e.Location.Y;


        var width = pbImage.Width;
        var height = pbImage.Height;
        //根据原来的比例改变鼠标位置
        pbImage.Width = (int)(pbImage.Width * (e.Delta > 0 ? 1.1 : 0.9)); //改变控件宽
        // Each wheel event scales by 10% whatever the size of its Delta, and the int cast
        // truncates, so zooming in then out does not restore the size: 400 becomes 440, then 396.
        pbImage.Height = (int)(pbImage.Height * (e.Delta > 0 ? 1.1 : 0.9)); //改变控件高

        // Shift by the growth of the cursor's offset so the point under it stays put: width 400 to
        // 440 with cursor x 100 gives shiftX = 10, moving 10 left.
        var shiftX = (int)((pbImage.Width / (double)width - 1) * currentX);
        var shiftY = (int)((pbImage.Height / (double)height - 1) * currentY);
        pbImage.Location = new Point(pbImage.Location.X - shiftX, pbImage.Location.Y - shiftY);
    }

    private void PbImage_MouseMove(object sender, MouseEventArgs e)
    {
        if (_isMoving)
        {
            //计算 鼠标左键移动时，前后位置的坐标差
            var setX = _curPoint.X - Cursor.Position.X;
            var setY = _curPoint.Y - Cursor.Position.Y;

            //根据坐标差，对控件进行位置变换
            pbImage.Location = new Point(pbImage.Location.X - setX,
                pbImage.Location.Y - setY);

            //重新复制控件位置
            _curPoint.X = Cursor.Position.X;
            _curPoint.Y = Cursor.Position.Y;
        }
    }

    private void PbImage_MouseUp(object sender, MouseEventArgs e)
    {
        // 如果鼠标抬起(退出拖动)
        if (e.Button == MouseButtons.Left)
        {
            _isMoving = false;
        }
    }

    private void PbImage_MouseDown(object sender, MouseEventArgs e)
    {
        if (e.Button == MouseButtons.Left)
        {
            //获取当前鼠标位置
            _curPoint = new Point(Cursor.Position.X, Cursor.Position.Y);
            
            _isMoving = true;
        }else if (e.Button == MouseButtons.Middle)
        {
            SetScreenSize();
        }
    }
    #region Method

    public void DisposeImage()
    {
        pbImage.Image?.Dispose();
        pbImage.Image = null;
    }

    /// <summary>
    /// The control keeps the given bitmap, and DisposeImage is what disposes it.
    /// </summary>
    public void LoadImage(Bitmap image) => pbImage.Image = image;

    public void SetScreenSize()
    {
        // Resets any zoom or pan by fitting pbImage to the whole panel, and Zoom mode keeps the
        // image's aspect ratio inside it.
        pbImage.Location = new Point(0, 0);
        pbImage.Width = Width;
        pbImage.Height = Height;
        pbImage.SizeMode = PictureBoxSizeMode.Zoom;
    }

    #endregion
}
