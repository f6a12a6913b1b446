/*
 * Defines two scale maxima, Plus9 = 0 and Plus18 = 1, with Description labels "+9" and "+18".
 */
using System.ComponentModel;

namespace PRIRORA.NetworkTypes
{
    public enum LoudnessMeterScaleMax
    {
        [Description("+9")]
        Plus9,
        [Description("+18")]
        Plus18,
    }
}
