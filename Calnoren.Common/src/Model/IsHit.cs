/*
 * Five outcome codes: NA is 0, and TP, TN, FP and FN are 1 to 4.
 */
using Calnoren.Common.Model;

namespace Calnoren.Common.Model
{
    public enum IsHit
    {
        NA=0,
        TP = 1,
        TN = 2,
        FP = 3,
        FN = 4
    }
}
