/*
 * Shared wire constants: the vendor id used when sending and receiving, and the enum values
 * written to and read from message headers and command bodies.
 */
using SolteRen.ConMon;


namespace PRIRORA.DanteBrineLinVendor.Implementation
{
    public static class Constants
    {
        /// <summary>
        /// Returns a new VendorId on each access, built from the ASCII bytes of "Brinelin".
        /// </summary>
        public static VendorId BrineLinVendorId => new VendorId(
            new byte[] { (byte) 'R', (byte) 'e', (byte) 'd', (byte) 'n', (byte) 'e', (byte) 't' });

        /// <summary>
        /// Members take implicit values from 0 upward (SetChannelGain is 9, SetTrimEnabled 15). The
        /// composer sends (byte)command, so inserting or reordering members changes what goes on
        /// the wire.
        /// </summary>
        public enum Command : byte
        {
            LedTestModeOn = 0,
            LedTestModeOff,
            PanelLockOn,
            PanelLockOff,
            ClearOvers,
            SetTrimHeadroom,
            SetTrimMaxGain,
            SetTrimMaxAtten,
            SetGainDisplayOffset,
            SetChannelGain,
            SetChannelPad,
            SetChannelImpedence,
            SetChannelPhantom,
            SetChannelPhase,
            SetChannelHpf,
            SetTrimEnabled
        }

        public enum Type : uint
        {
            StatusRequest = 1,
            UnitChange = 3,
            Command = 6,
            Unknown = 7
        }

        public enum Unit : uint
        {
            None = 0,
            Mp8R = 8
        }
    }
}
