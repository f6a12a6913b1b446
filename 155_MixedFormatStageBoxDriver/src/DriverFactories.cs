/*
 * Builders that turn configured counts into driver objects for a slot's IO, each filling one hook
 * of its base builder. The audio builders return input and output channel collections, the source
 * builder makes one pair driver per number, and the GPIO builder chooses drivers from the
 * profile's IO style. Numbers generated here start at 1.
 */
namespace PRIRORA.MixedFormatStageBox.Driver
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using PRIRORA.IODevice;
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.NetworkTypes.RoutingAssignerArgs;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.IODevice.Construction;


    internal sealed class ActionScopeDriveConverter : AudioDeviceIOBuilder<DanteDeviceIO, AnalogueOutputChannelDriver>
    {
        /// <summary>
        /// Used only for inputs absent from InputsWithMic, because the mic check is tested first
        /// and wins.
        /// </summary>
        public bool LineOnlyInputsHaveGain { get; set; } = false;

        /// <summary>
        /// Input numbers on the same 1-based scale as the range below; null means no input gets a
        /// mic driver.
        /// </summary>
        public ushort[] InputsWithMic { get; set; }

        protected override IEnumerable<DanteDeviceIO> BuildInputChannels(Slot slot)
        {
            // Each number from 1 to InputCount picks one factory, and SelectMany concatenates the
            // results in number order. Example: with InputCount 3, InputsWithMic {2} and no line
            // gain, inputs 1 and 3 get plain drivers and input 2 gets a mic driver. ToList fixes
            // the result at build time.
            return Enumerable.Range(1, this.InputCount).SelectMany<int, DanteDeviceIO>(number =>
            {
                if (this.InputsWithMic != null && Array.Exists(this.InputsWithMic, i => i == number))
                {
                    return AnalogueInputWithMicChannelDriver.AnalogueInputWithMicChannelDrivers(slot, 1, (ushort)number);
                }
                else if (this.LineOnlyInputsHaveGain)
                {
                    return AnalogueInputWithLineGainChannelDriver.AnalogueInputWithLineGainChannelDrivers(slot, 1, (ushort)number);
                }
                else
                {
                    return AnalogueInputChannelDriver.AnalogueInputChannelDrivers(slot, 1, (ushort)number);
                }
            }).ToList();
        }

        protected override IEnumerable<AnalogueOutputChannelDriver> BuildOutputChannels(Slot slot)
        {
            // Outputs use one analogue driver type whatever the input options are.
            return AnalogueOutputChannelDriver.AnalogueOutputChannelDrivers(slot, this.OutputCount);
        }
    }

    internal sealed class ClientSiteDriveConverter : SourceDeviceIOBuilder<DigitalInputPairDriver>
    {
        protected override DigitalInputPairDriver BuildOne(Slot slot, int number)
        {
            return new DigitalInputPairDriver(slot, number);
        }
    }

    internal sealed class DirectoryServiceDriveConverter : DeviceIOBuilder
    {
        /// <summary>
        /// Both counts default to 0, which makes Enumerable.Range yield an empty driver array.
        /// </summary>
        public ushort InputCount { get; set; } = 0;

        public ushort OutputCount { get; set; } = 0;

        public bool OutputsHaveOwnership { get; set; } = true;

        public override DeviceIO[] BuildDeviceIO(IoFamilyProfile ioFamilyProfile)
        {
            // None throws ArgumentException and any unlisted style throws
            // ArgumentOutOfRangeException, so only Input and Output build drivers.
            switch (ioFamilyProfile.IoStyle)
            {
                case PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.None:
                    throw new ArgumentException();
                case PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.Input:
                    return Enumerable.Range(1, this.InputCount)
                        .Select(number => new GpioInputDriver(ioFamilyProfile.Slot, number))
                        .ToArray<DeviceIO>();
                case PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.Output:
                {
                    // The flag defaults to true, so outputs get GpioOutputDriver unless a caller
                    // clears it.
                    if (!this.OutputsHaveOwnership)
                    {
                        return Enumerable.Range(1, this.OutputCount)
                            .Select(number => new GpioOutputWithoutOwnershipDriver(ioFamilyProfile.Slot, number))
                            .ToArray<DeviceIO>();
                    }
                    else
                    {
                        return
                            Enumerable.Range(1, this.OutputCount)
                                .Select(number => new GpioOutputDriver(ioFamilyProfile.Slot, number))
                                .ToArray<DeviceIO>();
                    }
                }
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }

    internal sealed class IconInfoDriveConverter : AudioDeviceIOBuilder<DigitalInputChannelDriver, DigitalOutputChannelDriver>
    {
        protected override IEnumerable<DigitalInputChannelDriver> BuildInputChannels(Slot slot)
        {
            return DigitalInputChannelDriver.DigitalInputChannelDrivers(slot, this.InputCount);
        }

        protected override IEnumerable<DigitalOutputChannelDriver> BuildOutputChannels(Slot slot)
        {
            return DigitalOutputChannelDriver.DigitalOutputChannelDrivers(slot, this.OutputCount);
        }
    }
}
