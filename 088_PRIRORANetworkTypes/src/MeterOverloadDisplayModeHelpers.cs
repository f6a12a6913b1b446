/*
 * Adds flag tests to MeterOverloadDisplayMode.
 */
namespace PRIRORA.NetworkTypes
{
    public static class MeterOverloadDisplayModeHelpers
    {
        public static bool AnyOverloadDisplayRequired(this MeterOverloadDisplayMode overloadDisplayMode)
        {
            // True if any one of the three overload display flags is set, for example
            // OverloadDisplayInfiniteHold on its own.
            return (overloadDisplayMode & (MeterOverloadDisplayMode.OverloadDisplay | MeterOverloadDisplayMode.OverloadDisplayInfiniteHold | MeterOverloadDisplayMode.OverloadDisplayPreferInfiniteHold)) != 0;
        }

        public static bool OverloadDisplayPreferInfiniteHold(this MeterOverloadDisplayMode overloadDisplayMode)
        {
            // True only when every bit of the prefer-infinite-hold flag is present; other flags
            // have no effect.
            return ((overloadDisplayMode & MeterOverloadDisplayMode.OverloadDisplayPreferInfiniteHold) == MeterOverloadDisplayMode.OverloadDisplayPreferInfiniteHold);
        }
    }
}
