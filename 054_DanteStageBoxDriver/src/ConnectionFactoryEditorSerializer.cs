/*
 * Turns an IO family profile into the DeviceIO array for its slot. Analogue profiles get input
 * channels built from the inherited InputCount and the channel ranges given at construction, and
 * Dante profiles get none. Any other style is rejected with an exception.
 */
using System;
using System.Linq;
using PRIRORA.DanteStageBox;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.DanteStageBox.Driver
{
    sealed class ConnectionFactoryEditorSerializer : AudioDeviceIOBuilder
    {
        private readonly DanteChannelRanges channelRanges;

        public ConnectionFactoryEditorSerializer(DanteChannelRanges channelRanges)
        {
            this.channelRanges = channelRanges;
        }

        public override DeviceIO[] BuildDeviceIO(IoFamilyProfile ioFamilyProfile)
        {
            Slot slot = ioFamilyProfile.Slot;
            switch (ioFamilyProfile.IoStyle)
            {
                case IoStyle.None:
                    throw new ArgumentException();

                case IoStyle.Analogue:
                    // ToArray<DeviceIO> runs the sequence at once and copies it into an array
                    // typed as the base DeviceIO.
                    return SymbolCollectionEditorSerializer.SaveEmulatorAndReplaceBuilder(slot, InputCount, channelRanges).ToArray<DeviceIO>();

                case IoStyle.Dante:
                    return new DeviceIO[0];

                // Reached for enum values outside the named cases, such as an integer cast to
                // IoStyle.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
