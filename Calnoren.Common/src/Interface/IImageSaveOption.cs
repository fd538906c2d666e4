using Calnoren.Common.Helper;
using System;
using System.Drawing.Imaging;

namespace Calnoren.Common.Interface
{
    /// <summary>
    /// 图片保存选项
    /// </summary>
    public interface IImageSaveOption : IComplexDisplay, ICloneable
    {
        /// <summary>
        /// 图片保存子目录
        /// </summary>
        string ImageSaveSubDirectory { get; set; }
        /// <summary>
        /// 是否保存原图
        /// </summary>
        bool IsSaveOriginImage { get; set; }
        /// <summary>
        /// 图片格式
        /// </summary>
        ImageFormat ImageFormat { get; set; }
    }
}
