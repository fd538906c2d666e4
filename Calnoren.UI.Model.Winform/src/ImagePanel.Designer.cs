namespace Calnoren.UI.Model.Winform;

partial class ImagePanel
{
    private System.ComponentModel.IContainer components = null;

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    #region Component Designer generated code

    private void InitializeComponent()
    {
        pbImage = new PictureBox();
        ((System.ComponentModel.ISupportInitialize)pbImage).BeginInit();
        SuspendLayout();
        // 
        // pbImage
        // 
        pbImage.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        pbImage.BackColor = Color.Transparent;
        pbImage.Location = new Point(3, 3);
        pbImage.Name = "pbImage";
        pbImage.Size = new Size(370, 277);
        pbImage.SizeMode = PictureBoxSizeMode.Zoom;
        pbImage.TabIndex = 0;
        pbImage.TabStop = false;
        // 
        // ImagePanel
        // 
        AutoScaleDimensions = new SizeF(7F, 17F);
        AutoScaleMode = AutoScaleMode.Font;
        Controls.Add(pbImage);
        Name = "ImagePanel";
        Size = new Size(376, 283);
        ((System.ComponentModel.ISupportInitialize)pbImage).EndInit();
        ResumeLayout(false);
    }

    #endregion

    private PictureBox pbImage;
}
