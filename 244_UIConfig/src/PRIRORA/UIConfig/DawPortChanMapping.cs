/*
 * Converts between regular DAW channel numbers and regular DAW control MIDI port numbers, with
 * each port covering a fixed block of DawChansPerPort consecutive channels. Each method asserts
 * its input lies within its AssignerRegularityHelper range, subtracts that range's minimum, scales
 * by the block size, then adds the other range's minimum.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.UIConfig
{
    public static class DawPortChanMapping
    {
        public const int DawChansPerPort = 8;

        public static int PortForDawChan(int dawChanRegular)
        {
            PriroraAssert.Assert((dawChanRegular >= AssignerRegularityHelper.Min(AssignerRegularity.PerDawChan)
                         && dawChanRegular <= AssignerRegularityHelper.Max(AssignerRegularity.PerDawChan)),
                  "DawPortChanMapping.PortForDawChan given invalid dawChanRegular.");
            
            // Integer division groups channels in blocks of eight: channel offsets 0 to 7 give the
            // first port, and offset 8 gives the second.
            return ((dawChanRegular - AssignerRegularityHelper.Min(AssignerRegularity.PerDawChan)) / DawChansPerPort)
                + AssignerRegularityHelper.Min(AssignerRegularity.PerDawControlMidiPort);
        }

        public static void DawChansForPort(int dawPortRegular, out int firstDawChanRegular, out int lastDawChanRegular)
        {
            PriroraAssert.Assert((dawPortRegular >= AssignerRegularityHelper.Min(AssignerRegularity.PerDawControlMidiPort)
                         && dawPortRegular <= AssignerRegularityHelper.Max(AssignerRegularity.PerDawControlMidiPort)),
                  "DawPortChanMapping.DawChansForPort given invalid dawPortRegular.");

            firstDawChanRegular = (
                    (dawPortRegular - AssignerRegularityHelper.Min(AssignerRegularity.PerDawControlMidiPort)) * DawChansPerPort
                ) + AssignerRegularityHelper.Min(AssignerRegularity.PerDawChan)
                ;

            // The range is inclusive, so port offset 1 yields channel offsets 8 through 15.
            lastDawChanRegular = firstDawChanRegular + DawChansPerPort - 1;
        }
    }
}
