/*
 * Shows a file picker as soon as the form loads and turns the chosen picture into a HALCON image
 * in HImg. DialogResult starts as Cancel and becomes OK only once HImg is not null. So cancelling
 * the picker, choosing a file Bitmap cannot open, or a conversion that gives null all leave
 * Cancel. The picker belongs to the form and is disposed with it.
 */
using Calnoren.Common.Base;
using HalconDotNet;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace Calnoren.UI.Model.Winform.Dialog
{
    /// <summary>
    /// 离线图片：打开时让用户选择一个图片文件，读入 HImg 后以 OK 关闭；取消选择或所选文件不是图片则以 Cancel 关闭
    /// </summary>
    public class OfflineImageFrm : Form
    {
        public HImage HImg { get; private set; }

        private readonly OpenFileDialog openFileDialog = new OpenFileDialog()
        {
            Title = "选择离线图片",
            Filter = "图片|*.bmp;*.jpg;*.jpeg;*.png;*.tif;*.tiff|所有文件|*.*",
        };

        public OfflineImageFrm()
        {
            Text = "离线图片";
            StartPosition = FormStartPosition.CenterParent;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            DialogResult = DialogResult.Cancel;
            if (openFileDialog.ShowDialog(this) == DialogResult.OK)
            {
                Bitmap file;
                try
                {
                    // Bitmap's constructor throws ArgumentException when the file cannot be read
                    // as an image; that is the only exception caught here.
                    file = new Bitmap(openFileDialog.FileName);
                }
                catch (ArgumentException)
                {
                    // 不是图片的文件：提示后以 Cancel 关闭
                    MessageBox.Show(this, $"{openFileDialog.FileName}不是图片文件", Text);
                    return;
                }
                // The using disposes the loaded bitmap once HImg is built, since a bitmap read
                // from a file keeps that file open until disposed.
                using (var image = file)
                {
                    // Example: an 8bppIndexed grey image gives 8 and is converted directly, while
                    // a 32bppArgb image gives 32 and is redrawn into 24 bits below.
                    if (Image.GetPixelFormatSize(image.PixelFormat) == 8)
                    {
                        HImg = image.ConvertBitmapToHImage();
                    }
                    else
                    {
                        // Colour images are drawn into 24-bit BGR, the layout the conversion reads.
                        using (var bitmap = new Bitmap(image.Width, image.Height, PixelFormat.Format24bppRgb))
                        {
                            using (var g = Graphics.FromImage(bitmap))
                                g.DrawImage(image, 0, 0, image.Width, image.Height);
                            HImg = bitmap.ConvertBitmapToHImage();
                        }
                    }
                }
                if (HImg != null)
                    DialogResult = DialogResult.OK;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                openFileDialog.Dispose();
            base.Dispose(disposing);
        }
    }
}
