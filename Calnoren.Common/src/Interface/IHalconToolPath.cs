/*
 * Implementers return a list of string paths for their Halcon tools.
 */
using System.Collections.Generic;

namespace Calnoren.Common.Interface
{
    public interface IHalconToolPath
    {
        List<string> GetHalconToolPathList();
    }
}
