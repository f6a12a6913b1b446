using System;
using PRIRORA.NetworkTypes.IODevice;

namespace PRIRORA.IOCard
{
    public static class ClockSelectionExtensions
    {
        public static RensaviaOutputPairSettings.ClockSelection ToClockSelect(this bool state)
        {
            return state ? RensaviaOutputPairSettings.ClockSelection.FollowWithSrcClk : RensaviaOutputPairSettings.ClockSelection.Free;
        }

        public static bool ToBool(this RensaviaOutputPairSettings.ClockSelection clockSelection)
        {
            // Maps clock selection back to the bool used by ToClockSelect: Free is false,
            // FollowWithSrcClk true; any other value throws.
            if (clockSelection == RensaviaOutputPairSettings.ClockSelection.Free)
            {
                return false;
            }
            if (clockSelection == RensaviaOutputPairSettings.ClockSelection.FollowWithSrcClk)
            {
                return true;
            }
            throw new ArgumentOutOfRangeException("clockSelection");
        }
    }
}
