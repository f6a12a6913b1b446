/*
 * Defines integration times numbered implicitly from OneSec = 0 to Infinite = 6; each value is an
 * index, not a duration, so TenSec is 2, not 10.
 */
using System.ComponentModel;

namespace PRIRORA.NetworkTypes
{
    public enum PhaseScopeLeqIntegration
    {
        [Description("1 sec")]
        OneSec,
        [Description("2 sec")]
        TwoSec,
        [Description("10 sec")]
        TenSec,
        [Description("30 sec")]
        ThirtySec,
        [Description("1 min")]
        OneMin,
        [Description("2 min")]
        TwoMin,
        [Description("Infinite")]
        Infinite,
    }
}
