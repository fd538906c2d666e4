/*
 * Edits a List<T> of simple values as lines of text in a modal window. Each element is written on
 * its own line, and when the window closes the text is split and parsed into a new list. Only int,
 * short, long, float, double, string and DateTime element types are converted; any other T falls
 * through to the base editor, which returns the value unchanged.
 */
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms.Design;

namespace Calnoren.Common.Helper;

/// <summary>
///     简单集合的属性编辑器(分行显示)
/// </summary>
/// <typeparam name="T"></typeparam>
public class SimpleCollectionEditor<T> : UITypeEditor
{
    public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
    {
        return UITypeEditorEditStyle.Modal;
    }

    public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
    {
        var editorService =
            (IWindowsFormsEditorService)provider.GetService(
                typeof(IWindowsFormsEditorService));

        if (editorService != null)
        {
            Form form = new();

            form.FormBorderStyle = FormBorderStyle.SizableToolWindow;
            form.StartPosition = FormStartPosition.CenterParent;

            var name = context.PropertyDescriptor.DisplayName;
            var description = context.PropertyDescriptor.Description;
            form.Text = $"{name}--{description}";

            TextBox tbox = new()
            {
                Dock = DockStyle.Fill,
                Multiline = true,
                ScrollBars = ScrollBars.Both
            };
            form.Controls.Add(tbox);

            // A value that is not a List<T>, such as null or an array, starts with an empty text
            // box.
            if (value is List<T> lt)
            {
                lt.ForEach(t =>
                {
                    tbox.AppendText(t.ToString());
                    tbox.AppendText("\r\n");
                });
            }

            // Blocks until the window closes; the text is applied however the window is closed.
            form.ShowDialog();

            // Line breaks and commas both separate entries and empty pieces are dropped, so
            // "1,2\r\n\r\n3" gives "1", "2" and "3". Spaces are kept and passed to the parsers as
            // typed.
            List<string> list = tbox.Text.Split(new[] { '\r', '\n', ',' }, StringSplitOptions.RemoveEmptyEntries)
                .ToList();

            // The simple type name picks the parser and each case returns a new list; a piece that
            // fails to parse makes Parse throw out of EditValue.
            switch (typeof(T).Name)
            {
                case "Int32":
                    return list.ConvertAll(u => int.Parse(u));
                case "Int16":
                    return list.ConvertAll(u => short.Parse(u));
                case "Int64":
                    return list.ConvertAll(u => long.Parse(u));
                case "Single":
                    return list.ConvertAll(u => float.Parse(u));
                case "Double":
                    return list.ConvertAll(u => double.Parse(u));
                case "String":
                    return list;
                case "DateTime":
                    return list.ConvertAll(u => DateTime.Parse(u));
            }
        }

        return base.EditValue(context, provider, value);
    }
}
