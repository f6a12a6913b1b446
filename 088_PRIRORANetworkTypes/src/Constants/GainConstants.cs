/*
 * Fader gain limits in dB: closed is -10000, below minimum on at -85 and minimum open at -50; both
 * maxima are +10.
 */
namespace PRIRORA.NetworkTypes.Constants
{
    public static class GainConstants
    {
        public const double FaderClosedDB = -10000;
        public const double MinOnDB = -85.0;
        public const double MinFaderOpenDB = -50.0;
        public const double MaxConsoleFaderDB = 10.0;
        public const double MaxConsoleDawFaderDB = 10.0;
    }
}
