/*
 * Implementers carry a settable list of AutoDeleteSetOption entries; no other members are
 * required.
 */
using Calnoren.Common.Model;
using System.Collections.Generic;

namespace Calnoren.Common.Interface
{
    public interface IAutoDeleteSet
    {
        List<AutoDeleteSetOption> DeleteOptions { get; set; }

        
    }
}
