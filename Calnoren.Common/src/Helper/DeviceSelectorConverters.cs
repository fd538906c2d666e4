/*
 * Concrete drop-down converters for the property grid. Four of them build the key-to-text
 * dictionary for ComboBoxItemTypeConvert from data read at call time: device types from
 * DeviceFactory, and devices, process methods and Halcon tool paths resolved from the Autofac
 * container in GlobalVar. BaudRateConverter offers fixed rates as a plain string list.
 */
using Autofac;
using Calnoren.Common.Factory;
using Calnoren.Common.Interface;
using Calnoren.Common.Model;
using System.ComponentModel;

namespace Calnoren.Common.Helper;

/// <summary>
///     设备类型选择：类型代码 - 类型描述，只列出可赋给T的设备
/// </summary>
public class DeviceTypeSelectorConverter<T> : ComboBoxItemTypeConvert
{
    public override Dictionary<string, string> GetConvertDict(ITypeDescriptorContext context)
    {
        Dictionary<string, string> dict = new Dictionary<string, string>();
        // Assigning by index instead of Add means a repeated type code keeps its last description
        // rather than throwing.
        DeviceFactory.GetAllSupportDeviceTypeNames(typeof(T)).ForEach(a => dict[a.TypeCode] = a.TypeDescription);
        return dict;
    }
}

/// <summary>
///     设备选择：设备Id - 设备名称，只列出类型为T的设备
/// </summary>
public class DeviceIdSelectorConverter<T> : ComboBoxItemTypeConvert
{
    public override Dictionary<string, string> GetConvertDict(ITypeDescriptorContext context)
    {
        Dictionary<string, string> dict = new Dictionary<string, string>();
        // A fresh lifetime scope per call, so the list reflects the container each time the
        // drop-down asks; the scope is disposed once the dictionary is filled.
        using (var scope = GlobalVar.Container.BeginLifetimeScope())
        {
            // Filters by runtime type: only devices that are T are listed, keyed by Id with the
            // name shown.
            scope.Resolve<List<IDevice>>().Where(d => d is T).ToList().ForEach(d => dict[d.Id] = d.Name);
        }

        return dict;
    }
}

/// <summary>
///     流程方法选择：方法代码 - 方法描述
/// </summary>
public class ProcessMethodSelectorConverter : ComboBoxItemTypeConvert
{
    public override Dictionary<string, string> GetConvertDict(ITypeDescriptorContext context)
    {
        Dictionary<string, string> dict = new Dictionary<string, string>();
        using (var scope = GlobalVar.Container.BeginLifetimeScope())
        {
            scope.Resolve<List<ProcessMethodAttribute>>().ForEach(m => dict[m.MethodCode] = m.MethodDesc);
        }

        return dict;
    }
}

/// <summary>
///     算法工具选择：流程配置中的算法脚本路径
/// </summary>
public class HalconToolNameSelector : ComboBoxItemTypeConvert
{
    public override Dictionary<string, string> GetConvertDict(ITypeDescriptorContext context)
    {
        Dictionary<string, string> dict = new Dictionary<string, string>();
        using (var scope = GlobalVar.Container.BeginLifetimeScope())
        {
            // The key is the full path and the shown text is only the file name, so two paths with
            // the same file name show the same text and ConvertFrom maps that text back to the
            // first of them.
            scope.Resolve<IProcessConfig>().GetHalconToolPathList().ForEach(p => dict[p] = Path.GetFileNameWithoutExtension(p));
        }

        return dict;
    }
}

/// <summary>
///     常用波特率
/// </summary>
public class BaudRateConverter : StringConverter
{
    public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
    {
        return true;
    }

    /// <summary>
    /// GetStandardValuesExclusive is not overridden, so a rate outside this list can still be
    /// typed.
    /// </summary>
    public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
    {
        return new StandardValuesCollection(new[] { "1200", "2400", "4800", "9600", "19200", "38400", "57600", "115200" });
    }
}
