/*
 * Converts between a boolean flag and the output pair clock selection in both directions, with
 * true meaning MasterClock48k and false meaning AvSync.
 */
using PRIRORA.NetworkTypes.IODevice;
using System;

namespace PRIRORA.IOCard
{
    public static class StoreStreamRegistryTree
    {
        public static RensaviaOutputPairSettings.ClockSelection
            ConnectWindow(this bool clockSelectionAsBool)
        {
            return clockSelectionAsBool
                ? RensaviaOutputPairSettings.ClockSelection.MasterClock48k
                : RensaviaOutputPairSettings.ClockSelection.AvSync;
        }

        /// <summary>
        /// Reverses ConnectWindow, so converting a flag to a selection and back returns the same
        /// flag.
        /// </summary>
        public static bool TestStream(this RensaviaOutputPairSettings.ClockSelection clockSelection)
        {
            switch (clockSelection) 
            {
                case RensaviaOutputPairSettings.ClockSelection.AvSync:
                    return false;
                case RensaviaOutputPairSettings.ClockSelection.MasterClock48k:
                    return true;
                // Any other value, such as an integer cast to the enum, throws instead of being
                // mapped to a flag.
                default:
                    throw new ArgumentOutOfRangeException(nameof(clockSelection));
            }
        }
    }
}
