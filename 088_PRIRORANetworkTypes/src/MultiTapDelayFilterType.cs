 /*
  * Defines filter types with explicit values, from Off = 0 through BandPass = 3.
  */
 namespace PRIRORA.NetworkTypes
{
    public enum MultiTapDelayFilterType
    {
        Off = 0,
        LowPass = 1,
        HighPass = 2,
        BandPass = 3
    }
}
