/*
 * Supplies a fader gain law from one fixed table of decibel values and control positions that
 * every instance shares. Callers can test compatibility with UseMe, or call BuildLawIfCompatible
 * to get a law or null.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.TalbeVik.Laws;

namespace PRIRORA.TalbeVik.Laws
{
    public class ControlRoomCoreFaderGainLaw : FaderGainPiecewiseLaw
    {
        private static readonly FaderLawConfigData lawConfigData;

        static ControlRoomCoreFaderGainLaw()
        {
            // The two arrays pair by index: -10 dB goes with position 54, 0 dB with 74 and 12 dB
            // with 94, so editing one array needs the matching edit in the other.
            var dbs = new double[] { - 10000, -85, -60, -40, -30, -20, -10, -5, 0, 6, 12 };
            var pos = new double[] { 0, 0.5, 8, 18, 29, 40, 54, 64, 74, 84, 94 };
            lawConfigData = new FaderLawConfigData(dbs, pos, true);
        }

        public ControlRoomCoreFaderGainLaw(RealPrepareEventArgs prepareEventArgs, double maxControlPosition, double minControlPosition)
            : base(lawConfigData, prepareEventArgs, maxControlPosition, minControlPosition)
        {
        }

        public static bool UseMe(PrepareEventArgs prepareEventArgs)
        {
            // If the display mode is not gain, the table check is skipped.
            return prepareEventArgs.DisplayAs == DisplayAs.DisplayAsGain && PiecewiseLaw.UseMe(lawConfigData, prepareEventArgs);
        }

        public static ILaw BuildLawIfCompatible(RealPrepareEventArgs realPrepareEventArgs, double maxControlPosition, double minControlPosition)
        {
            // Stays null when UseMe fails, so an incompatible setup gives null rather than an
            // exception.
            ILaw law = null;

            if (UseMe(realPrepareEventArgs))
                law = new ControlRoomCoreFaderGainLaw(realPrepareEventArgs, maxControlPosition, minControlPosition);

            return law;
        }
    }
}
