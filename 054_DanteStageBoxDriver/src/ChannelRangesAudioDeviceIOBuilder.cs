/*
 * Builds the device IO objects for one IO family of a device, using the device's Dante channel
 * ranges. BuildDeviceIO switches on the family's IO style. Primary input subscription families get
 * inputs from AudioInputFactory, sized by InputCount. Input-to-output families get no IO.
 * Input-to-input families throw ArgumentException, and any other style throws
 * ArgumentOutOfRangeException.
 */
using System;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.DanteStageBox.Driver
{
    internal sealed class ChannelRangesAudioDeviceIOBuilder
        : AudioDeviceIOBuilder
    {
        /// <summary>
        /// Set once by the constructor and handed to the factory for every input family this
        /// builder serves.
        /// </summary>
        private readonly DanteChannelRanges channelRanges;


        /// <summary>
        ///     Initialises the class with the channel ranges of the device.
        /// </summary>
        /// <param name="channelRanges">Channel ranges of the device.</param>
        public ChannelRangesAudioDeviceIOBuilder(DanteChannelRanges channelRanges)
        {
            this.channelRanges = channelRanges;
        }

        public override DeviceIO[] BuildDeviceIO(IoFamilyProfile ioFamilyProfile)
        {
            Slot slot = ioFamilyProfile.Slot;
            switch (ioFamilyProfile.IoStyle)
            {
                case IoStyle.InputToInputSubscriptionRoutingAssigner:
                    throw new ArgumentException();
                case IoStyle.PrimaryInputSubscriptionRoutingAssigner:
                    return AudioInputFactory.CreateInputs(slot,
                        1,
                        InputCount,
                        channelRanges)
                        .ToArray<DeviceIO>();
                case IoStyle.InputToOutputRoutingAssigner:
                    // An empty array rather than null, so this family contributes no IO.
                    return new DeviceIO[0];

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
