/*
 * Describes a GPI input device as a single Io on the profile's slot, carrying GPI states and
 * holding one Component. The result is returned as a one-element DeviceIO array, whatever the
 * profile's IoStyle is.
 */
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;

namespace SyncCardAdapter
{
    class AddinSiteActivityService : DeviceIOBuilder
    {
        public const int windowInitializedAndlogCount = int.MaxValue;

        public AddinSiteActivityService()
        {
        }

        public override DeviceIO[] BuildDeviceIO(IoFamilyProfile ioFamilyProfile)
        {
            const ushort inputEntity = 1;

            // There is only one IODevice, with one IO and one Component

            var io = new Io(ioFamilyProfile.Slot, inputEntity, ioFamilyProfile.IoStyle, "1", Signals.GpiStates, int.MaxValue);
            var component = new Component(io, 1, "1", Signals.GpiStates, int.MaxValue);

            return new[] { new DeviceIO(io, new Component[] { component }) };
        }
    }
}
