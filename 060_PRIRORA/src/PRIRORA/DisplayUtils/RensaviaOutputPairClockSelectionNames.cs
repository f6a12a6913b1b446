/*
 * Gives user-facing text for the two clock selections of a RENSAVIA output pair.
 */
using System;

using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;


namespace PRIRORA.DisplayUtils
{
    /// <summary>
    /// Display names for RENSAVIA output pair clock selection.
    /// </summary>
    public static class RensaviaOutputPairClockSelectionNames
    {
        public static string FullDisplayName( this RensaviaOutputPairSettings.ClockSelection clockSelection )
        {
            switch( clockSelection )
            {
                case RensaviaOutputPairSettings.ClockSelection.Internal:
                    return "Internal";

                case RensaviaOutputPairSettings.ClockSelection.FromRx:
                    return "Input";

                default:
                    // Any other value, such as an integer cast to the enum, throws
                    // ArgumentOutOfRangeException instead of falling back to ToString as the other
                    // name helpers do.
                    throw new ArgumentOutOfRangeException( nameof( clockSelection ) );
            }
        }
    }
}
