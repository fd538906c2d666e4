/*
 * Contract for building an import object from string data and reporting a message through an out
 * parameter.
 */
namespace Calnoren.Common.Interface
{
    public interface IImportFromFileInEditor
    {
        IImportFromFileInEditor GetImportObject(string data, out string msg);

        bool ICSVOutput(object o);
    }
}
