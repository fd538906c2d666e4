/*
 * Holds one captured image and turns it into saved files and a bitmap for display. Assigning
 * HImage also clones it into HImage_2 when the save option asks for original images. SaveImage
 * writes that clone, and by default disposes it, or else writes HImage. GetDisplayImage converts
 * the clone or HImage once and caches the result in ShowImage. Each use of HImage_2 takes a
 * private lock and checks for null both before and after locking, so saving, display conversion
 * and disposal take turns on the clone. The subclasses add a pseudo-colour view, a copy built from
 * a defect save option, and saving of several suffixed files.
 */
using Calnoren.Common.Base;
using Calnoren.Common.Helper;
using Calnoren.Common.Model;
using HalconDotNet;
using System.Drawing;
using System.Drawing.Imaging;

namespace Calnoren.Common.Interface {
    /// <summary>
    ///     拍摄图片
    /// </summary>
    public class ImageSet : IImageSet, IDisposable {
        /// <summary>
        /// Backing field for Id; an empty or whitespace value makes the getter build one from
        /// InitialTime.
        /// </summary>
        private string id = "";


        /// <summary>
        ///     图片ID
        /// </summary>
        public string Id {
            get {
                // The generated Id is cached, so later reads return the same value. For example,
                // an InitialTime of 14:05:09.123 gives "140509123".
                if (string.IsNullOrWhiteSpace(id))
                    id = InitialTime.ToString("HHmmssfff");
                return id;
            }
            set => id = value;
        }

        /// <summary>
        /// Set when the object is created, so a generated Id reflects creation time rather than
        /// save time unless this is reassigned first.
        /// </summary>
        public DateTime InitialTime { get; set; } = DateTime.Now;

        /// <summary>
        ///     相机ID
        /// </summary>
        public string CameraId { get; set; }


        /// <summary>
        /// Backing field so the setter can decide whether to make the HImage_2 copy.
        /// </summary>
        private HImage hImage = null;

        /// <summary>
        ///     检测图片
        /// </summary>
        public virtual HImage HImage {
            get => hImage;
            set {
                hImage = value;
                // The clone is made only at assignment time and only if IsSaveOriginImage is
                // already true. Switching the option on later does not create a copy for an image
                // that is already set.
                if (value != null && ImageSaveOption.IsSaveOriginImage) HImage_2 = hImage.Clone();
            }
        }

        /// <summary>
        ///     拷贝一份出来的检测图片，用于区分图像处理等 后续处理和界面上的显示 在 SaveOrigin = true
        ///     或者在保存检测图的时候调用到这个图像对象的时候为非空
        /// </summary>
        public virtual HImage HImage_2 { get; set; } = null;

        /// <summary>
        ///     显示图片
        /// </summary>
        public Bitmap ShowImage { get; set; } = null;

        /// <summary>
        ///     数据
        /// </summary>
        public virtual string ImageData { get; set; }
        /// <summary>
        ///     产品ID
        /// </summary>
        public string PID { get; set; } = "";
        /// <summary>
        ///     图片保存配置
        /// </summary>
        public virtual IImageSaveOption ImageSaveOption { get; set; } = new ImageSaveOption();

        /// <summary>
        ///     保存锁
        /// </summary>
        public object SaveLock { get; set; } = new object();

        /// <summary>
        ///     使用的图片格式组
        /// </summary>
        public static Dictionary<ImageFormat, string> ImageFormatPostDict = new Dictionary<ImageFormat, string> {
            { ImageFormat.Bmp, "bmp" }, { ImageFormat.Jpeg, "jpg" }, { ImageFormat.Png, "png" },
            { ImageFormat.Tiff, "tif" }
        };

        /// <summary>
        ///     halcon使用的格式字典
        /// </summary>
        public static Dictionary<ImageFormat, string> ImageFormatPostDictForHalcon = new Dictionary<ImageFormat, string> {
            { ImageFormat.Bmp, "bmp" }, { ImageFormat.Jpeg, "jpeg" }, { ImageFormat.Png, "png" },
            { ImageFormat.Tiff, "tiff" }
        };

        /// <summary>
        /// Guards every read, write and dispose of HImage_2 in this class. MultiImageSet has its
        /// own lock, because this one is private.
        /// </summary>
        private object _hImage2OpLock = new object();

        /// <summary>
        ///     保存图片
        /// </summary>
        /// <param name="imageDir">图片目录</param>
        /// <param name="image">指定保存的位图</param>
        /// <param name="imageName">图片名称</param>
        /// <param name="imageFormat">图片格式</param>
        /// <param name="isDisposeHImage2">退出保存时候Dispose掉HImage_2</param>
        public virtual void SaveImage(string imageDir, Bitmap image = null, string imageName = "",
            ImageFormat imageFormat = null, bool isDisposeHImage2 = true) {
            // Delegates to the overload with the out path and discards the path.
            SaveImage(imageDir, out _, image, imageName, imageFormat, isDisposeHImage2);
        }

        /// <summary>
        ///     保存图片 并且返回文件加地址
        /// </summary>
        /// <param name="imageDir">图片目录</param>
        /// <param name="image">指定保存的位图</param>
        /// <param name="imageName">图片名称</param>
        /// <param name="imageFormat">图片格式</param>
        /// <param name="isDisposeHImage2">退出保存时候Dispose掉HImage_2</param>
        public virtual void SaveImage(string imageDir, out string filePath, Bitmap image = null,
            string imageName = "", ImageFormat imageFormat = null, bool isDisposeHImage2 = true) {
            // With no name, the file is named after Id.
            if (string.IsNullOrWhiteSpace(imageName))
                imageName = Id;
            // Falls back to the configured format, which is PNG by default in both save option
            // classes.
            if (imageFormat == null)
                imageFormat = ImageSaveOption.ImageFormat;
            string post = "";
            // Known formats map to a fixed extension, e.g. Jpeg to "jpg". Any other format uses
            // its lower-cased ToString, e.g. ImageFormat.Gif gives "gif".
            if (ImageFormatPostDict.ContainsKey(imageFormat))
                post = ImageFormatPostDict[imageFormat];
            else
                post = imageFormat.ToString().ToLower();

            // Halcon writes TIFF for any format missing from the Halcon table. In that case the
            // file content is TIFF while the extension still comes from post.
            string halconFormat = "tiff";
            if (ImageFormatPostDictForHalcon.ContainsKey(imageFormat))
                halconFormat = ImageFormatPostDictForHalcon[imageFormat];
            // For example, directory "D:\img", Id "140509123" and PNG give "D:\img\140509123.png".
            // This path is returned even when nothing ends up being written.
            filePath = Path.Combine(imageDir, imageName + "." + post);
            // A supplied Bitmap takes priority. In that branch neither Halcon image is written and
            // HImage_2 is left undisposed, whatever isDisposeHImage2 says.
            if (image != null)
                image.Save(filePath, imageFormat);
            else {
                // The outer check skips the lock when there is no copy. The inner check is needed
                // because another thread may dispose and null the copy between the check and the
                // lock.
                if (HImage_2 != null) {
                    lock (_hImage2OpLock) {
                        if (HImage_2 != null) {
                            HImage_2?.WriteImage(halconFormat, 0, filePath);
                            // Once the copy is disposed and nulled, later GetDisplayImage calls
                            // fall back to HImage and Dispose has nothing left to free.
                            if (isDisposeHImage2) {
                                HImage_2?.Dispose();
                                HImage_2 = null;
                            }
                        }
                    }
                } else {
                    // Used only when no copy exists. If both images are null, no file is written.
                    HImage?.WriteImage(halconFormat, 0, filePath);
                }
            }
        }

        /// <summary>
        ///     获取界面显示的图片
        /// </summary>
        public virtual Bitmap GetDisplayImage() {
            // The first call converts and caches the bitmap. Later calls return the cached bitmap
            // even if HImage changes afterwards.
            if (ShowImage == null) {
                // The copy is preferred over HImage, under the same lock that SaveImage and
                // DisposeHImage_2 use.
                if (HImage_2 != null) {
                    lock (_hImage2OpLock) {
                        if (HImage_2 != null)
                            ShowImage = HImage_2?.ConvertHImageToBitmap();
                    }
                } else if (HImage != null) {
                    ShowImage = HImage?.ConvertHImageToBitmap();
                }
            }

            // Null when neither Halcon image is set.
            return ShowImage;
        }

        /// <summary>
        ///     释放内存
        /// </summary>
        public virtual void Dispose() {
            // Only the copy is freed, and only when original saving is off. HImage and ShowImage
            // are not disposed here.
            if (!ImageSaveOption.IsSaveOriginImage)
                DisposeHImage_2();
        }

        /// <summary>
        ///     释放图片内存
        /// </summary>
        public virtual void DisposeHImage_2() {
            // Double-checked under the lock for the same reason as in SaveImage, so a second call
            // or a concurrent save finds null and does nothing.
            if (HImage_2 != null) {
                lock (_hImage2OpLock) {
                    if (HImage_2 != null) {
                        HImage_2?.Dispose();
                        HImage_2 = null;
                    }
                }
            }
        }
    }

    /// <summary>
    ///     明暗组图像
    /// </summary>
    public class DualImageSet : ImageSet {
        /// <summary>
        ///     明暗组的灰度情况
        /// </summary>
        public List<int> GrayLimits { get; set; } = new List<int> { 0, 0 };

        /// <see cref="ImageSet.GetDisplayImage" />
        public override Bitmap GetDisplayImage() {
            // Cached like the base version, but the conversion order differs.
            if (ShowImage == null) {
                // Unlike the base class, HImage is tried before HImage_2, and no lock is taken.
                if (HImage != null) {
                    // GrayLimits must hold at least two entries. Its first two values are passed
                    // as the lower and upper gray bounds, with a default of 0 and 0.
                    ShowImage = HImage.ConvertGrayImageToPesudoColorfulImage(GrayLimits[0],
                        GrayLimits[1]);
                } else if (HImage_2 != null) {
                    ShowImage = HImage_2.ConvertGrayImageToPesudoColorfulImage(GrayLimits[0],
                        GrayLimits[1]);
                }
            }

            return ShowImage;
        }
    }


    /// <summary>
    ///     机器学习图片
    /// </summary>
    public class MLImageSet : ImageSet {
        /// <summary>
        /// Copies Id and PID from the source. HImage refers to the same object as imgSet.HImage;
        /// only HImage_2, when created, is a separate clone.
        /// </summary>
        public MLImageSet(IImageSet imgSet, DefectImageSaveOption saveOption) {
            Id = imgSet.Id;
            PID = imgSet.PID;
            // Runs before HImage is assigned, so the setter's IsSaveOriginImage check sees the
            // options after DataFrom has applied them. Field initialisers run first, so
            // ImageSaveOption is already a DefectImageSaveOption here.
            ImageSaveOption.DataFrom(saveOption);
            HImage = imgSet.HImage;
        }

        /// <summary>
        /// Leaves PID at its default empty string.
        /// </summary>
        public MLImageSet(HImage hImage, DefectImageSaveOption saveOption, string imgId, int imgIndex,
            int productIndex) {
            Id = imgId;
            ImageSaveOption.DataFrom(saveOption);
            ImageIndex = imgIndex;
            ProductIndex = productIndex;
            HImage = hImage;
        }

        /// <summary>
        /// Keeps every default, including the fresh DefectImageSaveOption.
        /// </summary>
        public MLImageSet() {
        }

        /// <summary>
        ///     图片序列
        /// </summary>
        public int ImageIndex { get; set; }

        /// <summary>
        ///     产品序列
        /// </summary>
        public int ProductIndex { get; set; }

        /// <summary>
        ///     前台处理时间
        /// </summary>
        public DateTime PreTreatedTime { get; set; }

        /// <summary>
        ///     存储设置
        /// </summary>
        public override IImageSaveOption ImageSaveOption { get; set; } = new DefectImageSaveOption();

        /// <summary>
        ///     图片前缀
        /// </summary>
        public string Prefix { get; set; } = "";

        /// <summary>
        ///     像素单位
        /// </summary>
        public float PixelSize { get; set; } = 1;

        /// <summary>
        ///     图片是否已经经过前端处理
        /// </summary>
        public bool PreTreatedFlag { get; set; } = true;
    }

    /// <summary>
    ///     多镜头图片集合
    /// </summary>
    public class MultiImageSet : ImageSet {
        /// <summary>
        ///     图像处理原始图片
        /// </summary>
        public override HImage HImage { get; set; } = null;

        /// <summary>
        /// Separate from the base class's private lock. Every HImage_2 and fusion operation in this
        /// class locks this object.
        /// </summary>
        private object _hImage2OpLock = new object();

        /// <summary>
        ///     拷贝的检测图片
        /// </summary>
        public override HImage HImage_2 { get; set; } = null;

        /// <summary>
        ///     融合图片
        /// </summary>
        public List<HImage> FusionImages { get; set; } = new List<HImage>();

        /// <summary>
        ///     保存图片
        /// </summary>
        /// <param name="imageDir">图片目录</param>
        /// <param name="image">指定保存的位图</param>
        /// <param name="imageName">图片名称</param>
        /// <param name="imageFormat">图片格式</param>
        /// <param name="isDisposeHImage2">退出保存时候Dispose掉HImage_2</param>
        public override void SaveImage(string imageDir, Bitmap image = null, string imageName = "",
            System.Drawing.Imaging.ImageFormat imageFormat = null, bool isDisposeHImage2 = true) {
            // This overload overrides the base one, so a call through an ImageSet reference
            // also runs this save.
            SaveImage(imageDir, out _, image, imageName, imageFormat, isDisposeHImage2);
        }

        /// <summary>
        ///     保存图片 并且返回文件加地址
        /// </summary>
        /// <param name="imageDir">图片目录</param>
        /// <param name="image">指定保存的位图</param>
        /// <param name="imageName">图片名称</param>
        /// <param name="imageFormat">图片格式</param>
        /// <param name="isDisposeHImage2">退出保存时候Dispose掉HImage_2</param>
        public override void SaveImage(string imageDir, out string filePath, Bitmap image = null,
            string imageName = "", System.Drawing.Imaging.ImageFormat imageFormat = null,
            bool isDisposeHImage2 = true) {
            // Name and format are resolved exactly as in the base save.
            if (string.IsNullOrWhiteSpace(imageName))
                imageName = Id;
            if (imageFormat == null)
                imageFormat = ImageSaveOption.ImageFormat;
            string post = "";
            if (ImageSet.ImageFormatPostDict.ContainsKey(imageFormat))
                post = ImageSet.ImageFormatPostDict[imageFormat];
            else
                post = imageFormat.ToString().ToLower();

            string halconFormat = "tiff";
            if (ImageSet.ImageFormatPostDictForHalcon.ContainsKey(imageFormat))
                halconFormat = ImageSet.ImageFormatPostDictForHalcon[imageFormat];

            // A suffix is appended after the extension, e.g. "140509123.png.org1". filePath is
            // reassigned for each file written, so the out value ends up as the last file written.
            filePath = Path.Combine(imageDir, imageName + "." + post + ".org1");
            if (image != null)
                image.Save(filePath, imageFormat);
            else {
                // HImage is written directly. Unlike the base class, it is not replaced by
                // HImage_2 when a copy exists. Because HImage is an auto-property here, assigning
                // it makes no copy.
                HImage?.WriteImage(halconFormat, 0, filePath);
            }
            // The copy, if any, is always saved as ".org2", even when a Bitmap was supplied for
            // ".org1".
            if (HImage_2 != null) {
                lock (_hImage2OpLock) {
                    if (HImage_2 != null) {
                        filePath = Path.Combine(imageDir, imageName + "." + post + ".org2");
                        HImage_2?.WriteImage(halconFormat, 0, filePath);
                        if (isDisposeHImage2) {
                            HImage_2?.Dispose();
                            HImage_2 = null;
                        }
                    }
                }
            }
            // Each non-null fusion image is saved under its list index. Null entries leave gaps,
            // e.g. fusion0 and fusion2.
            for (int i = 0; i < FusionImages.Count; i++) {
                var subFImg = FusionImages[i];
                if (subFImg != null) {
                    lock (_hImage2OpLock) {
                        filePath = Path.Combine(imageDir, $"{imageName}.{post}.fusion{i}");
                        subFImg?.WriteImage(halconFormat, 0, filePath);
                        // Disposed images remain in the list until the Clear below, so the list
                        // must not be read in between.
                        if (isDisposeHImage2) {
                            subFImg?.Dispose();
                        }
                    }
                }
            }
            // With isDisposeHImage2 false, the fusion images are kept for a later
            // DisposeHImage_Fusion.
            if (isDisposeHImage2) {
                FusionImages?.Clear();
            }
        }

        /// <summary>
        ///     获取界面显示的图片
        /// </summary>
        public override Bitmap GetDisplayImage() {
            // Same logic as the base class, but it takes this class's lock.
            if (ShowImage == null) {
                if (HImage_2 != null) {
                    lock (_hImage2OpLock) {
                        if (HImage_2 != null)
                            ShowImage = HImage_2?.ConvertHImageToBitmap();
                    }
                } else if (HImage != null) {
                    ShowImage = HImage?.ConvertHImageToBitmap();
                }
            }

            return ShowImage;
        }

        /// <see cref="ImageSet.Dispose" />
        public override void Dispose() {
            // When original images are saved, this returns at once, so neither the copy nor the
            // fusion images are freed.
            if (ImageSaveOption.IsSaveOriginImage)
                return;
            DisposeHImage_2();
            DisposeHImage_Fusion();
        }

        /// <summary>
        ///     释放图片内存2
        /// </summary>
        public override void DisposeHImage_2() {
            // The base method locks the base class's private lock, so this override repeats the
            // logic under this class's lock.
            if (HImage_2 != null) {
                lock (_hImage2OpLock) {
                    if (HImage_2 != null) {
                        HImage_2?.Dispose();
                        HImage_2 = null;
                    }
                }
            }
        }

        /// <summary>
        ///     释放融合图片内存
        /// </summary>
        public virtual void DisposeHImage_Fusion() {
            // A null or empty list returns immediately.
            if (FusionImages == null || !(FusionImages.Count > 0))
                return;
            // Each image is disposed under the shared lock, so a concurrent save cannot write an
            // image that is being disposed.
            foreach (var subFImg in FusionImages) {
                if (subFImg != null) {
                    lock (_hImage2OpLock) {
                        subFImg?.Dispose();
                    }
                }
            }

            // Clearing the list makes a repeated call return early instead of disposing the same
            // images again.
            FusionImages?.Clear();
        }
    }
}
