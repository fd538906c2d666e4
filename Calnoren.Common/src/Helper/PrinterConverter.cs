/*
 * Offers the installed printer names as a fixed drop-down list for a string property, optionally
 * narrowed by the Filter text.
 */
using System.ComponentModel;

namespace Calnoren.Common.Helper;
/// <summary>
/// 打印机列表
/// </summary>
public class PrinterConverter : StringConverter
{
    /// <summary>
    /// 自定义属性
    /// </summary>
    public string Filter { get; set; }
    /// <summary>
    /// The parameterless form leaves Filter null, so every installed printer is listed.
    /// </summary>
    public PrinterConverter()
    {
    }

    public PrinterConverter(string filter)
    {
        Filter = filter;
    }
    public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext? context)
    {
        var items = new List<string>();
        var printers = System.Drawing.Printing.PrinterSettings.InstalledPrinters;
        foreach (string printer in printers)
        {
            // A blank or whitespace-only Filter lists all printers. Otherwise the match is a
            // case-sensitive substring test, so "PDF" keeps "Label-PDF" but not "label pdf".
            if (!string.IsNullOrWhiteSpace(Filter))
            {
                if (printer.Contains(Filter))
                {
                    items.Add(printer);
                }
            }
            else
            {
                items.Add(printer);
            }

        }
        return new TypeConverter.StandardValuesCollection(items);
    }

    public override bool GetStandardValuesSupported(ITypeDescriptorContext? context)
    {
        return true;
    }

    public override bool GetStandardValuesExclusive(ITypeDescriptorContext? context)
    {
        // Being exclusive, the grid offers only these names and does not accept free text.
        return true;
    }
}
