/*
 * Decides whether a real-valued control sits in an end zone, the stretch of travel beyond its
 * scaled range, using the midpoint between the scaled limit and the travel limit as the threshold.
 */
using PRIRORA.NetworkTypes;


namespace PRIRORA.DisplayUtils
{
    public static class DisplayEndZoneValue
    {
        public static bool ValueIsInAnEndZone( PrepareEventArgs prepareArgs, ValueEventArgs valueArgs )
        {
            var isInEndZone = false;

            if( prepareArgs is RealPrepareEventArgs prepareReal )
            {
                if( valueArgs is RealValueEventArgs valueReal )
                {
                    // A zone only exists where travel extends past the scaled range. Example:
                    // TravelMin -10 and ScaledMin 0 give a threshold of -5, so -6 is in the bottom
                    // zone but -4 is not. Non-real arguments return false.
                    if( prepareReal.TravelMin < prepareReal.ScaledMin && valueReal.RealValue < ( prepareReal.ScaledMin + prepareReal.TravelMin ) / 2 )
                    {
                        // Bottom end zone
                        isInEndZone = true;
                    }
                    else if( prepareReal.TravelMax > prepareReal.ScaledMax && valueReal.RealValue > ( prepareReal.ScaledMax + prepareReal.TravelMax ) / 2 )
                    {
                        // Top end zone
                        isInEndZone = true;
                    }
                }
            }

            return isInEndZone;
        }
    }
}
