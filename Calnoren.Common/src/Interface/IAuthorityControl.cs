/*
 * Implementers expose a settable list of string keys, and the interface requires nothing else.
 */
using System.Collections.Generic;

namespace Calnoren.Common.Interface
{
    public interface IAuthorityControl
    {
        List<string> AuthorityControlKeys { get; set; }

        

    }
}
