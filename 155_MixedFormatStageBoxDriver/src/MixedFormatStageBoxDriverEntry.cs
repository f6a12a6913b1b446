using System;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace PRIRORA.MixedFormatStageBox.Driver
{
    /// <summary>
    ///     Builds the GPIO device io objects of a slot.
    /// </summary>
    internal sealed class MixedFormatStageBoxDriverEntry : DeviceIOBuilder
    {
        /// <summary>
        /// Counts are GPIO indices used as 1-based ranges; zero builds no objects.
        /// </summary>
        private ushort _inputCount;
        private ushort _outputCount;
        /// <summary>
        /// Defaults to true, so outputs get ownership unless turned off.
        /// </summary>
        private bool _outputsHaveOwnership = true;

        /// <summary>
        ///     Gets or sets the number of input channels for this device.
        /// </summary>
        public ushort InputCount
        {
            get
            {
                return _inputCount;
            }

            set
            {
                _inputCount = value;
            }
        }

        /// <summary>
        ///     Gets or sets the number of output channels for this device.
        /// </summary>
        public ushort OutputCount
        {
            get
            {
                return _outputCount;
            }

            set
            {
                _outputCount = value;
            }
        }

        public bool OutputsHaveOwnership
        {
            get
            {
                return _outputsHaveOwnership;
            }

            set
            {
                _outputsHaveOwnership = value;
            }
        }

        /// <summary>
        ///     Builds the individual device io objects
        /// </summary>
        /// <param name="ioFamilyProfile">argument provided during the slot discovery process</param>
        public override DeviceIO[] BuildDeviceIO(IoFamilyProfile ioFamilyProfile)
        {
            // The profile's direction decides whether inputs or outputs are built; one slot yields
            // only one kind.
            switch (ioFamilyProfile.IoStyle)
            {
                case IoStyle.None:
                    // A slot with no direction cannot be built.
                    throw new ArgumentException();

                case IoStyle.Rx:
                    // One driver per index 1..InputCount, each sharing the profile's slot.
                    return Enumerable
                        .Range(1, InputCount)
                        .Select(number => new DigitalInputPairDriver(ioFamilyProfile.Slot, number))
                        .ToArray<DeviceIO>();

                case IoStyle.Tx:
                    // The ownership setting is read at build time, so changing it later does not
                    // alter objects already built.
                    if (!OutputsHaveOwnership)
                        return
                            Enumerable
                            .Range(1, OutputCount)
                            .Select(number => new DigitalOutputWithoutOwnershipPairDriver(ioFamilyProfile.Slot, number))
                            .ToArray<DeviceIO>();
                    else
                        return Enumerable
                        .Range(1, OutputCount)
                        .Select(number => new DigitalOutputPairDriver(ioFamilyProfile.Slot, number))
                        .ToArray<DeviceIO>();

                default:
                    // Catches IoStyle values not handled above.
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
