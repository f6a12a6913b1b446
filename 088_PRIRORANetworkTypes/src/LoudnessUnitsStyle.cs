/*
 * Defines two units styles, U = 0 and K = 1, each labelled by a one-letter Description.
 */
using System.ComponentModel;

namespace PRIRORA.NetworkTypes
{
    public enum LoudnessUnitsStyle
    {
        [Description("U")]
        U,
        [Description("K")]
        K,
    }
}
