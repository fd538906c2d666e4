using Calnoren.Common.Model;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using HImage = HalconDotNet.HImage;

namespace Calnoren.Common.Interface
{
    /// <summary>
    /// 图片集合
    /// </summary>
    public interface IImageSet : IDisposable
    {
        /// <summary>
        /// 拍照的标准时间
        /// </summary>
        DateTime InitialTime { get; set; }
        /// <summary>
        /// 标识
        /// </summary>
        string Id { get; set; }
        /// <summary>
        /// 相机ID
        /// </summary>
        string CameraId { get; set; }
        /// <summary>
        /// 主图片
        /// </summary>
        HImage HImage { get; set; }
        /// <summary>
        /// 副图片
        /// </summary>
        HImage HImage_2 { get; set; }
        /// <summary>
        /// 要进行显示的图片
        /// </summary>
        Bitmap ShowImage { get; set; }
        /// <summary>
        /// 配方ID
        /// </summary>
        string PID { get; set; }
        /// <summary>
        /// 进行保存图片的锁
        /// </summary>
        object SaveLock { get; set; }
        /// <summary>
        /// 图片保存选项
        /// </summary>
        IImageSaveOption ImageSaveOption { get; set; }
        /// <summary>
        /// 图片数据转换成文本格式
        /// </summary>
        string ImageData { get; set; }
        /// <summary>
        /// 保存图像
        /// </summary>
        /// <param name="imageDir">图片主目录</param>
        /// <param name="imageName">图名称</param>
        /// <param name="imageFormat">图格式</param>
        /// <param name="isDisposeHImag2">是否释放副图片(释放后无法继续保存)</param>
        void SaveImage(string imageDir, Bitmap image = null, string imageName = "", ImageFormat imageFormat = null, bool isDisposeHImag2 = true);
        /// <summary>
        /// 释放HImage_2
        /// </summary>
        void DisposeHImage_2();
        /// <summary>
        /// 获取需要显示的图片
        /// </summary>
        /// <returns></returns>
        Bitmap GetDisplayImage();

    }
}
