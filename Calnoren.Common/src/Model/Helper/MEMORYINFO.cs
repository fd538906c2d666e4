/*
 * Holds physical, page-file and virtual memory figures; field order and widths follow the Windows
 * MEMORYSTATUSEX layout, so reordering fields changes that layout.
 */
namespace Calnoren.Common.Model.Helper
{
    /// <summary>
    /// MEMORYINFO 结构体
    /// </summary>
    internal struct MEMORYINFO
    {
        public uint dwLength;
        public uint dwMemoryLoad;
        public ulong ullTotalPhys;
        public ulong ullAvailPhys;
        public ulong ullTotalPageFile;
        public ulong ullAvailPageFile;
        public ulong ullTotalVirtual;
        public ulong ullAvailVirtual;
        public ulong ullAvailExtendedVirtual;
    };
}
