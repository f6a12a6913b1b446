/*
 * Builds the DeviceIO array for one IO family profile, using channel ranges fixed at construction.
 * Source profiles yield input channels made from the slot, InputCount and those ranges, while sink
 * profiles yield none.
 */
using System;
using System.Linq;
using PRIRORA.DanteStageBox.Driver;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.DanteStageBox.Driver
{
    internal sealed class ClientStackGroupAttribute : AudioDeviceIOBuilder
    {
        private readonly DanteChannelRanges channelRanges;

        public ClientStackGroupAttribute(DanteChannelRanges channelRanges)
        {
            this.channelRanges = channelRanges;
        }

        public override DeviceIO[] BuildDeviceIO(IoFamilyProfile ioFamilyProfile)
        {
            var slot = ioFamilyProfile.Slot;
            // Unknown throws ArgumentException and any value outside the three handled ones throws
            // ArgumentOutOfRangeException, so only Source and Sink return normally.
            switch (ioFamilyProfile.IoStyle)
            {
                case IoStyle.Unknown:
                    throw new ArgumentException();
                case IoStyle.Source:
                    return BookmarkProvider.RegisterReferenceAndClearServer(slot, this.InputCount, this.channelRanges)
                        .ToArray<DeviceIO>();
                case IoStyle.Sink:
                    return new DeviceIO[0];
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
