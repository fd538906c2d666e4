/*
 * One external file path for a collection editor: the property grid edits FilePath through
 * FileDialogEditor, and the item shows as its path through both IComplexDisplay and ToString.
 */
using System.ComponentModel;
using System.Drawing.Design;
using Calnoren.Common.Model;

namespace Calnoren.Common.Helper
{
    /// <summary>
    /// 文件路径选择项（集合编辑器中的一个外部文件）
    /// </summary>
    public class FileEditorSelector : IComplexDisplay
    {
        /// <summary>
        /// 文件路径
        /// </summary>
        [ResCategory("文件设置")]
        [ResDescription("外部文件路径")]
        [ResDisplayName("文件路径")]
        [Editor(typeof(FileDialogEditor), typeof(UITypeEditor))]
        public string FilePath { get; set; } = "";

        public string GetDisplayText()
        {
            // A path set to null from outside still shows as an empty string.
            return FilePath ?? "";
        }

        public override string ToString()
        {
            return GetDisplayText();
        }
    }
}
