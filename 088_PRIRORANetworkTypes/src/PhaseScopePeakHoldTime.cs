/*
 * Defines hold times by declaration order: ThreeSec = 0, TenSec = 1 and Infinite = 2, with None
 * last at 3, so None is not the zero value.
 */
using System.ComponentModel;

namespace PRIRORA.NetworkTypes
{
    public enum PhaseScopePeakHoldTime
    {
        [Description("3 sec")]
        ThreeSec,
        [Description("10 sec")]
        TenSec,
        [Description("Infinite")]
        Infinite,
        [Description("None")]
        None,
    }
}
