/*
 * Lists three clock sources: one internal and two external.
 */
using PRIRORA.Severity;

namespace PRIRORA.RouterCard
{
    public enum ClockSource
    {
        Internal,
        ExternalMadi,
        ExternalWordClock
    }
}
