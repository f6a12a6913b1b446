/*
 * Builds the device IOs of a stagebox for one IO family, keeping the sample-rate channel ranges
 * given at construction for the audio case. Audio families get PartitionDictionaryOutlineAttribute
 * items for the slot, starting at 1 and sized by InputCount. Event families get an empty array,
 * and IoStyle.None or an unknown style throws.
 */
using System;
using System.Diagnostics;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.DanteStageBox.Driver
{
    /// <summary>
    /// Constructs the IOs of a Stagebox device.
    /// </summary>
    internal sealed class StageBoxAudioDeviceIOBuilder : AudioDeviceIOBuilder
    {
        private readonly DanteChannelRanges sampleRateToChannelRanges;

        public StageBoxAudioDeviceIOBuilder(DanteChannelRanges sampleRateToChannelRanges)
        {
            this.sampleRateToChannelRanges = sampleRateToChannelRanges;
        }

        public override DeviceIO[] BuildDeviceIO(IoFamilyProfile ioFamilyProfile)
        {
            Slot slot = ioFamilyProfile.Slot;
            switch (ioFamilyProfile.IoStyle)
            {
                case IoStyle.None:
                    // In debug builds the assert reports the bad style before the exception; in
                    // release builds only the exception remains.
                    Debug.Assert(false, "Invalid IoStyle for io Family");
                    throw new ArgumentException();

                case IoStyle.Audio:
                    return PartitionDictionaryOutlineAttribute.LoadAssistantAndReplacePage(slot, 1, InputCount, sampleRateToChannelRanges).ToArray();

                case IoStyle.Event:
                    return new DeviceIO[0];

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
