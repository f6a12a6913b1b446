using System.Globalization;
using PRIRORA.IODevice;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;

using Signals = PRIRORA.SolraLor.Signals;

namespace SyncCardAdapter
{
    class TimecodeDeviceIOBuilder : DeviceIOBuilder
    {
        /// <summary>
        /// int.MaxValue means no limit on how many of these builders may exist.
        /// </summary>
        public const int MaxCount = int.MaxValue;

        public override DeviceIO[] BuildDeviceIO(PRIRORA.SolraLor.IoFamilyProfile ioFamilyProfile)
        {
            const int slotNumber = 1;
            // The sync card exposes one timecode IO in slot 1 with a single component numbered 1;
            // the Io is handed to the caller inside the DeviceIO.
            var syncCardIo = new Io(ioFamilyProfile.Slot, slotNumber, ioFamilyProfile.IoStyle, 1.ToString(CultureInfo.InvariantCulture), Signals.Timecode, uint.MaxValue);
            {
                var syncCardComponent = new Component(syncCardIo, 1, 1.ToString(CultureInfo.InvariantCulture), Signals.Timecode, uint.MaxValue);
                return new[] {new DeviceIO(syncCardIo, new[] {syncCardComponent})};
            }
        }
    }
}
