using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.IODevice;
using System.Globalization;

namespace SyncCardAdapter
{
    /// <summary>
    /// Builds the Midi device IO for the sync card adapter.
    /// </summary>
    internal class MidiDeviceIOBuilder
        : DeviceIOBuilder
    {
        /// <summary>
        /// Equal to int.MaxValue, so the IO and its component set no practical capacity limit.
        /// </summary>
        public const int MaxCapacity = 2147483647;
        #region Overrides

        /// <summary>
        /// Builds device IO domains.
        /// </summary>
        /// <param name="ioFamilyProfile">The IO family profile.</param>
        /// <returns>Device IO array.</returns>
        public override DeviceIO[] BuildDeviceIO(IoFamilyProfile ioFamilyProfile)
        {
            // A single MIDI IO numbered 1 in the profile's slot; the name uses the invariant
            // culture so it never varies with locale.
            Io io = new Io(ioFamilyProfile.Slot, 1, ioFamilyProfile.IoStyle,
                1.ToString(CultureInfo.InvariantCulture), Signals.Midi, MidiDeviceIOBuilder.MaxCapacity);
            {
                Component comp = new Component(io, 1, "1",
                    Signals.Midi,
                    MidiDeviceIOBuilder.MaxCapacity);
                return new DeviceIO[] { new DeviceIO(io, new Component[] { comp }) };
            }
        }

        #endregion Overrides
    }
}
