using System;
using PRIRORA.NetworkTypes.IODevice;

namespace PRIRORA.IOCard
{
    public static class ClockSelectionExtensions
    {
        public static RensaviaOutputPairSettings.ClockSelection ToClockSelect(this bool state)
        {
            return state ? RensaviaOutputPairSettings.ClockSelection.FromRx : RensaviaOutputPairSettings.ClockSelection.Internal;
        }

        public static bool ToBool(this RensaviaOutputPairSettings.ClockSelection clockSelection)
        {
            // Maps clock selection back to the bool used by ToClockSelect: Internal is false,
            // FromRx true; any other value throws.
            if (clockSelection == RensaviaOutputPairSettings.ClockSelection.Internal)
            {
                return false;
            }
            if (clockSelection == RensaviaOutputPairSettings.ClockSelection.FromRx)
            {
                return true;
            }
            throw new ArgumentOutOfRangeException("clockSelection");
        }
    }
}
