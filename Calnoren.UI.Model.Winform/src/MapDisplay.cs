/*
 * Shows a bitmap with its upper-left corner at a fixed position, either at its own size or scaled
 * to a requested size. The bitmap can be passed in or loaded from a file path. Any scaling is done
 * once in the constructor, so Draw only places the prepared ImageDisplay at Location. The
 * file-based constructor disposes the bitmap it loads once ImageDisplay has been derived from it.
 */
using Calnoren.Common.Helper;
using Calnoren.Common.Model;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Calnoren.UI.Model.Winform
{
    /// <summary>
    /// 缩略图
    /// </summary>
    public class MapDisplay : UIIndicator
    {
        /// <summary>
        /// 要展示的图片
        /// </summary>
        public Bitmap ImageDisplay { get; set; }

        /// <summary>
        /// 要展示的位置
        /// </summary>
        public PointF Location { get; set; } = new PointF(0, 0);

        public MapDisplay()
            : base()
        {

        }

        public MapDisplay(Bitmap image, PointF location, Size? adaptedSize = null)
        {
            Location = new PointF(location.X, location.Y);
            if (adaptedSize==null)
            {
                ImageDisplay = image.CopyBitmap();
            }
            else
            {
                // GetThumbnailImage scales to exactly the given width and height without keeping
                // the aspect ratio. The null callback and zero IntPtr fill the parameters that
                // this GDI+ call requires.
                ImageDisplay = image.GetThumbnailImage(adaptedSize.Value.Width, adaptedSize.Value.Height, null, new IntPtr()) as Bitmap;
            }          
        }

        public MapDisplay(string filePath,PointF location,Size? adaptedSize=null)
        {
            Location = new PointF(location.X, location.Y);

            Bitmap image = new Bitmap(filePath);
            if (adaptedSize == null)
            {
                ImageDisplay = image.CopyBitmap();
            }
            else
            {
                ImageDisplay = image.GetThumbnailImage(adaptedSize.Value.Width, adaptedSize.Value.Height, null, new IntPtr()) as Bitmap;
            }
            // GDI+ keeps a file locked while a Bitmap loaded from it is alive, so the loaded
            // bitmap is released as soon as ImageDisplay has been built from it.
            image.Dispose();
        }      
        public override object Clone()
        {
            var displayNew = new MapDisplay();
            // The image and Location are copied; the clone keeps an empty Name.
            displayNew.ImageDisplay = ImageDisplay.CopyBitmap();
            displayNew.Location = new PointF(Location.X, Location.Y);
            return displayNew;

        }

        public override void Draw(Graphics g)
        {
            g.DrawImage(ImageDisplay, Location);
        }

        /// <summary>
        /// The list text is the element's Name, which nothing in this class assigns.
        /// </summary>
        public override string GetDisplayText()
        {
            return Name;
        }
    }
}
