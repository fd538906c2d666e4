namespace Calnoren.Common.Model
{
    /// <summary>
    /// Each name defaults to an empty string, not null, until it is assigned.
    /// </summary>
    public class ImageFileSet
    {
        /// <summary>
        /// 原图文件名
        /// </summary>
        public string OriginImageFile { get; set; } = "";
        /// <summary>
        /// 适应后图片文件名
        /// </summary>
        public string FitImageFile { get; set; } = "";
        /// <summary>
        /// 缺陷图片文件名
        /// </summary>
        public string DefectImageFile { get; set; } = "";
    }
}
