/*
 * Defines grid regions built from cell points, with default members that derive the bounding
 * rectangle and its display strings. It also holds two image save option classes. Their attributes
 * drive categorised property editing, Clone copies each setting by hand, and GetDisplayText, which
 * ToString returns, lists only the settings that are active. ImageSet reads IsSaveOriginImage and
 * ImageFormat from these options when it copies and saves images.
 */
using Calnoren.Common.Helper;
using Calnoren.Common.Model;
using Newtonsoft.Json;
using System.ComponentModel;
using System.Drawing;

using System.Windows.Forms;

namespace Calnoren.Common.Interface {
    /// <summary>
    ///     区域接口 /// </summary>
    public interface IGridCell {
        /// <summary>Id，DataGridView中标识区域的标识和递增序号</summary>
        string Id { get; set; }

        /// <summary>区域名称</summary>
        public string Name { get; set; }

        /// <summary>起始点和size组成的矩形框</summary>
        public Rectangle AreaRect { get; set; }

        /// <summary>起始点描述字符串</summary>
        public string StartPositionStr =>
            AreaRect == default ? "无" : $"{AreaRect.X}," + $"{AreaRect.Y}";

        /// <summary>区域尺寸描述字符串</summary>
        public string AreaStr =>
            AreaRect == default ? "无" : $"{AreaRect.Width}," + $"{AreaRect.Height}";

        /// <summary>网格列表 表格中的每个元素代表的点（X,Y）  确定为（0,0）点为原点</summary>
        public List<Point> Cells { get; set; }

        /// <summary>根据网格信息计算起始Point和长宽矩形</summary>
        public void SetRectangeByCells() {
            // Cells must not be null. An empty list yields an all-zero rectangle, which equals
            // default, so both description strings show "无".
            if (Cells.Count == 0) {
                AreaRect = new Rectangle();
            } else {
                // The bounds are the smallest and largest X and Y over all cells.
                var minx = Cells.Min(u => u.X);
                var miny = Cells.Min(u => u.Y);
                var maxx = Cells.Max(u => u.X);
                var maxy = Cells.Max(u => u.Y);
                // The +1 counts both end cells. For example, cells (2,3), (4,3) and (2,5) give
                // Rectangle(2,3,3,3). A single cell at (0,0) gives Rectangle(0,0,1,1), which is
                // not default, so its strings read "0,0" and "1,1".
                AreaRect = new Rectangle(minx, miny, maxx - minx + 1, maxy - miny + 1);
            }
        }

        /// <summary>状态标识，被用在DataGridView中，代表了是否处于编辑状态</summary>
        public bool IsEditing { get; set; }
    }

    /// <summary>
    ///     网格基类
    /// </summary>
    public abstract class GridCellBase : IGridCell {
        /// <see cref="IGridCell.Id" />
        public string Id { get; set; }

        /// <see cref="IGridCell.Name" />
        public string Name { get; set; }

        /// <see cref="IGridCell.AreaRect" />
        public Rectangle AreaRect { get; set; }

        /// <see cref="IGridCell.Cells" />
        public List<Point> Cells { get; set; } = new List<Point>();

        /// <see cref="IGridCell.IsEditing" />
        [Browsable(false)]
        [JsonIgnore]
        public bool IsEditing { get; set; } = false;
    }

    /// <summary>
    ///     图片保存配置
    /// </summary>
    public class ImageSaveOption : IImageSaveOption, IComplexDisplay, ICloneable {
        /// <summary>
        ///     图片存储子目录
        /// </summary>
        [ResCategory("图片保存")]
        [ResDescription("图片保存文件夹子文件夹名称")]
        [ResDisplayName("子目录")]
        public string ImageSaveSubDirectory { get; set; }

        /// <summary>
        ///     克隆本体
        /// </summary>
        /// <returns></returns>
        public object Clone() {
            // Copies members one by one. A property added to this class must also be added here,
            // or clones get its default value.
            var newOption = new ImageSaveOption();
            newOption.ImageSaveSubDirectory = this.ImageSaveSubDirectory;
            newOption.IsSaveOriginImage = this.IsSaveOriginImage;
            // ImageFormat is a reference type, so the clone shares the same instance.
            newOption.ImageFormat = this.ImageFormat;
            newOption.IsSaveFitImage = this.IsSaveFitImage;
            newOption.AddtionalSaveType = this.AddtionalSaveType;
            // All five settings are copied.
            return newOption;
        }

        /// <summary>
        ///     获取文本信息
        /// </summary>
        /// <returns></returns>
        public override string ToString() {
            // Anything that shows the option through ToString shows the same summary.
            return GetDisplayText();
        }

        /// <summary>
        ///     获取显示文本信息
        /// </summary>
        /// <returns></returns>
        public string GetDisplayText() {
            // Only active settings are appended, each after a space. With no subdirectory the text
            // starts with a space, e.g. " 保存原图". With every setting at its default, the result is
            // empty.
            string result = "";
            if (!string.IsNullOrWhiteSpace(ImageSaveSubDirectory))
                result += "子目录：" + ImageSaveSubDirectory;

            // The chosen ImageFormat is never part of the summary.
            if (IsSaveOriginImage)
                result += " 保存原图";

            // The text is shown exactly as entered; the comma-separated types are not split.
            if (!string.IsNullOrWhiteSpace(AddtionalSaveType))
                result += " 保存" + AddtionalSaveType + "图片";

            if (IsSaveFitImage)
                result += " 保存拟合图片";

            // Can be empty; callers showing it get a blank summary.
            return result;
        }

        /// <summary>
        ///     保存原图
        /// </summary>
        [ResCategory("图片保存")]
        [ResDescription("是否保存原始图片")]
        [ResDisplayName("保存原始图片")]
        public bool IsSaveOriginImage { get; set; } = false;


        /// <summary>
        ///     图片保存格式
        /// </summary>
        [ResCategory("图片保存")]
        [ResDescription("图片保存格式")]
        [ResDisplayName("图片保存格式")]
        public System.Drawing.Imaging.ImageFormat ImageFormat { get; set; } = System.Drawing.Imaging.ImageFormat.Png;


        /// <summary>
        ///     保存拟合图片
        /// </summary>
        [ResCategory("图片保存")]
        [ResDescription("是否保存拟合/结果图片")]
        [ResDisplayName("保存拟合图片")]
        public bool IsSaveFitImage { get; set; } = false;

        /// <summary>
        ///     附加保存类型
        /// </summary>
        [ResCategory("图片保存")]
        [ResDescription("附加保存图片类型，多类型使用\",\"间隔。如要保存OK和NG图片，填写\"OK,NG\"")]
        [ResDisplayName("附加保存图片类型")]
        public string AddtionalSaveType { get; set; } = "";
    }

    /// <summary>
    ///     检测图片存储设置
    /// </summary>
    public class DefectImageSaveOption : IImageSaveOption, IComplexDisplay, ICloneable {
        /// <summary>
        ///     图片存储子目录
        /// </summary>
        [ResCategory("图片路径")]
        [ResDescription("图片保存文件夹子文件夹名称")]
        [ResDisplayName("子目录")]
        public string ImageSaveSubDirectory { get; set; }

        /// <summary>
        ///     克隆本体
        /// </summary>
        /// <returns></returns>
        public object Clone() {
            // Same hand-written copy as ImageSaveOption, covering the larger set of settings of
            // this class.
            var newOption = new DefectImageSaveOption();
            newOption.ImageSaveSubDirectory = this.ImageSaveSubDirectory;
            newOption.IsSaveOriginImage = this.IsSaveOriginImage;
            newOption.ImageFormat = this.ImageFormat;
            newOption.IsSaveDefectImage = this.IsSaveDefectImage;
            newOption.IsSaveImageWithDefects = this.IsSaveImageWithDefects;
            newOption.AddtionalSaveType = this.AddtionalSaveType;
            newOption.IsSaveOKImage = this.IsSaveOKImage;
            // Eight settings are copied. Any new property must be added to this list.
            newOption.IsCategoryByDefectType = this.IsCategoryByDefectType;
            return newOption;
        }

        /// <summary>
        ///     获取文本信息
        /// </summary>
        /// <returns></returns>
        public override string ToString() {
            // Same summary as GetDisplayText.
            return GetDisplayText();
        }
        /// <summary>
        ///     获取显示文本信息
        /// </summary>
        /// <returns></returns>
        public string GetDisplayText() {
            // Built the same way as in ImageSaveOption: only active settings are appended, each
            // after a space.
            string result = "";
            if (!string.IsNullOrWhiteSpace(ImageSaveSubDirectory))
                result += "子目录：" + ImageSaveSubDirectory;
            if (!string.IsNullOrWhiteSpace(AddtionalSaveType))
                result += " 指定类型：" + AddtionalSaveType;
            if (IsCategoryByDefectType)
                result += " 按照缺陷分类";
            if (IsSaveOriginImage)
                result += " 保存检测图";
            if (IsSaveImageWithDefects)
                result += " 保存带缺陷信息检测图";
            if (IsSaveDefectImage)
                result += " 保存缺陷图片";
            // Inverted compared with the other flags, because OK images are saved by default. The
            // text mentions this setting only when it has been switched off.
            if (!IsSaveOKImage)
                result += " 不保存OK图片";
            // With every setting at its default, the result is empty.
            return result;
        }


        /// <summary>
        ///     保存原图
        /// </summary>
        [ResCategory("图片保存")]
        [ResDescription("是否保存检测图片")]
        [ResDisplayName("保存检测图片")]
        public bool IsSaveOriginImage { get; set; } = false;


        /// <summary>
        ///     图片保存格式
        /// </summary>
        [ResCategory("图片保存")]
        [ResDescription("图片保存格式")]
        [ResDisplayName("图片保存格式")]
        public System.Drawing.Imaging.ImageFormat ImageFormat { get; set; } = System.Drawing.Imaging.ImageFormat.Png;

        /// <summary>
        ///     保存缺陷图片
        /// </summary>
        [ResCategory("图片保存")]
        [ResDescription("是否保存缺陷图片")]
        [ResDisplayName("保存缺陷图片")]
        public bool IsSaveDefectImage { get; set; } = false;

        /// <summary>
        ///     保存检测图带缺陷信息
        /// </summary>
        [ResCategory("图片保存")]
        [ResDescription("是否保存检测图片带缺陷信息")]
        [ResDisplayName("保存检测图片带缺陷信息")]
        public bool IsSaveImageWithDefects { get; set; } = false;

        /// <summary>
        ///     附加保存类型
        /// </summary>
        [ResCategory("	图片分类")]
        [ResDescription("指定保存图片的类型，多类型使用\",\"间隔。如要保存OK和NG图片，填写\"OK,NG\"。如果填写保存类型，优先级最高。")]
        [ResDisplayName("指定保存类型")]
        public string AddtionalSaveType { get; set; } = "";


        /// <summary>
        ///     保存OK图片
        /// </summary>
        [ResCategory("	图片分类")]
        [ResDescription("true：保存OK图片 false：不保存OK图片。优先级高于指定保存类型。")]
        [ResDisplayName("保存OK图片")]
        public bool IsSaveOKImage { get; set; } = true;


        /// <summary>
        ///     检测图片按缺陷类型分类
        /// </summary>
        [ResCategory("	图片分类")]
        [ResDescription("图片是否按照缺陷结果分类，优先级低于指定保存类型")]
        [ResDisplayName("按照缺陷分类")]
        public bool IsCategoryByDefectType { get; set; } = false;
    }
}
