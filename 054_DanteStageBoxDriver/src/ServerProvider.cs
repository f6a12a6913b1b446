/*
 * Builds one DeviceIO per channel for an IO family. An input family gets InputCount FormConverter
 * objects and an output family gets OutputCount FunctionOptions objects. Each is made from the
 * profile's slot, a channel number and the importer's ParameterRangeBuilder. The counts are
 * settable properties, and left at zero they yield empty arrays.
 */
using System;
using System.Linq;
using PRIRORA.DanteStageBox;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.DanteStageBox.Driver
{
    sealed class ServerProvider : DeviceIOBuilder
    {
        ResourceImporter resourceImporter;

        public ServerProvider(ResourceImporter resourceImporter) => this.resourceImporter = resourceImporter;

        public ushort InputCount { get; set; }

        public ushort OutputCount { get; set; }

        public override DeviceIO[] BuildDeviceIO(IoFamilyProfile ioFamilyProfile)
        {
            switch (ioFamilyProfile.IoStyle)
            {
                case IoStyle.Unknown:
                    // Unknown raises a bare ArgumentException; undefined enum values fall to
                    // default and raise ArgumentOutOfRangeException.
                    throw new ArgumentException();

                case IoStyle.Input:
                    // Channel numbers start at 1, so an InputCount of 3 gives channels 1, 2 and 3.
                    // The ushort count widens to int and is never negative.
                    return Enumerable.Range(1, InputCount)
                        .Select(channelNumber => new FormConverter(ioFamilyProfile.Slot, channelNumber, resourceImporter.ParameterRangeBuilder))
                        .ToArray<DeviceIO>();

                case IoStyle.Output:
                    return Enumerable
                        .Range(1, OutputCount)
                        .Select(channelNumber => new FunctionOptions(ioFamilyProfile.Slot, channelNumber, resourceImporter.ParameterRangeBuilder))
                        .ToArray<DeviceIO>();

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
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
