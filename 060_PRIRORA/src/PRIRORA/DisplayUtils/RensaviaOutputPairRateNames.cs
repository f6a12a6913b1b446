using System;

using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;


namespace PRIRORA.DisplayUtils
{
    /// <summary>
    /// Display names for RENSAVIA output pair rates; Default keeps its word, and the multipliers are
    /// shown as "x1", "x2" and "x4".
    /// </summary>
    public static class RensaviaOutputPairRateNames
    {
        public static string FullDisplayName( this RensaviaOutputPairSettings.Rate rate )
        {
            switch( rate )
            {
                case RensaviaOutputPairSettings.Rate.Default:
                    return "Default";

                case RensaviaOutputPairSettings.Rate.X1:
                    return "x1";

                case RensaviaOutputPairSettings.Rate.X2:
                    return "x2";

                case RensaviaOutputPairSettings.Rate.X4:
                    return "x4";

                default:
                    // An unlisted rate throws rather than falling back to the enum name.
                    throw new ArgumentOutOfRangeException( nameof( rate ) );
            }
        }
    }
}
