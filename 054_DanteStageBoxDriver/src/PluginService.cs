/*
 * Builds the device IO for one IO family. For an input family it asks DatabaseAttribute to create
 * InputCount channels for the profile's slot, passing the stored ResourceImporter and
 * DanteChannelRanges, and returns them as a DeviceIO array. An output family gets an empty array,
 * and the Unknown style or any undefined value throws. Dispose clears the importer and then always
 * calls the base Dispose.
 */
using System;
using System.Linq;
using PRIRORA.DanteStageBox;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.DanteStageBox.Driver
{
    sealed class PluginService : AudioDeviceIOBuilder
    {
        ResourceImporter resourceImporter;
        readonly DanteChannelRanges channelRanges;

        public PluginService(ResourceImporter resourceImporter, DanteChannelRanges channelRanges)
        {
            this.resourceImporter = resourceImporter;
            // The channel ranges are readonly and stay set after disposal; only the importer is
            // cleared.
            this.channelRanges = channelRanges;
        }


        public override DeviceIO[] BuildDeviceIO(IoFamilyProfile ioFamilyProfile)
        {
            Slot slot = ioFamilyProfile.Slot;
            switch (ioFamilyProfile.IoStyle)
            {
                case IoStyle.Unknown:
                    // Unknown raises a bare ArgumentException, while any undefined enum value
                    // falls to default and raises ArgumentOutOfRangeException.
                    throw new ArgumentException();

                case IoStyle.Input:
                    return DatabaseAttribute
                        .SortDockingPaneAndClearCommand(
                            resourceImporter,
                            slot,
                            InputCount,
                            channelRanges).ToArray<DeviceIO>();

                case IoStyle.Output:
                    // Output families build no channels; callers get an empty array, not null.
                    return new DeviceIO[0];

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                // The importer is cleared only on explicit disposal; the finally block still runs
                // base.Dispose.
                if (disposing)
                {
                    resourceImporter = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}
