/*
 * Builds the device IO for one IO family profile, taking the slot from it and choosing by its
 * IoStyle. Receive families get the input channels built with the channel ranges given at
 * construction, and transmit families get none.
 */
namespace PRIRORA.DanteStageBox.Driver
{
    using System;
    using System.Linq;
    using PRIRORA.DanteStageBox;
    using PRIRORA.IODevice;
    using PRIRORA.SolraLor;
    using PRIRORA.NetworkTypes;
    using PRIRORA.TempestDante;
    using PRIRORA.TempestDante.IODevice.Construction;

    internal sealed class DatabaseEventArgsConditionSet : AudioDeviceIOBuilder
    {
        /// <summary>
        /// The same ranges are passed with every receive build, so they apply to each slot this
        /// instance builds for.
        /// </summary>
        private readonly DanteChannelRanges channelRanges;

        public DatabaseEventArgsConditionSet(DanteChannelRanges channelRanges)
        {
            this.channelRanges = channelRanges;
        }

        public override DeviceIO[] BuildDeviceIO(IoFamilyProfile ioFamilyProfile)
        {
            PRIRORA.SolraLor.Domains.Slot slot = ioFamilyProfile.Slot;
            switch (ioFamilyProfile.IoStyle)
            {
                case RoutingAssignerArgs.IoStyle.Unspecified:
                    // An unspecified style is rejected rather than treated as either direction.
                    throw new ArgumentException();
                case RoutingAssignerArgs.IoStyle.Receive:
                    return
                        ControlStackConditionSet
                            .RebuildDeviceAndPublishAssistant(slot,
                                this.InputCount, this.channelRanges)
                            .ToArray<DeviceIO>();
                case RoutingAssignerArgs.IoStyle.Transmit:
                    // Transmit gives an empty array rather than null, so callers can iterate the
                    // result without a null check.
                    return new DeviceIO[] {};
                default:
                    // Reached by any IoStyle value outside the three named cases, such as one cast
                    // from an out-of-range integer.
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
