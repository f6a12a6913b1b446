/*
 * Defines two meter types, Peak = 0 and RMS = 1, each with a Description label.
 */
using System.ComponentModel;

namespace PRIRORA.NetworkTypes
{
    public enum PhaseScopeMeterType
    {
        [Description("Peak")]
        Peak,
        [Description("RMS")]
        RMS,
    }
}
