using System;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace PRIRORA.DanteStageBox.Driver
{
    /// <summary>An audio device io builder.</summary>
    internal sealed class DomainTypeMethodTree : DeviceIOBuilder
    {
        /// <summary>
        /// A plain backing field that defaults to 0. With a count of 0, the builder returns an
        /// empty array for that direction.
        /// </summary>
        ushort inputCount;

        /// <summary>Gets or sets the number of inputs.</summary>
        /// <value>Number of inputs.</value>
        public ushort InputCount
        {
            get
            {
                return inputCount;
            }

            set
            {
                inputCount = value;
            }
        }

        ushort outputCount;

        /// <summary>Gets or sets the number of outputs.</summary>
        /// <value>Number of outputs.</value>
        public ushort OutputCount
        {
            get
            {
                return outputCount;
            }

            set
            {
                outputCount = value;
            }
        }

        /// <summary>Builds the device input/output components based on the specified IO family profile.</summary>
        /// <param name="ioFamilyProfile">The IO family profile to use for building the device input/output components.</param>
        /// <returns>The built device input/output components.</returns>
        public override DeviceIO[] BuildDeviceIO(IoFamilyProfile ioFamilyProfile)
        {
            switch (ioFamilyProfile.IoStyle)
            {
            case IoStyle.Hydro:
                throw new ArgumentException();

            case IoStyle.Primary:
                // Channel numbers are 1-based. For example, InputCount 4 creates channels 1, 2, 3
                // and 4 on the profile's slot.
                return Enumerable.Range(1, InputCount).Select(channel => new DirectoryQueueMethodTree(ioFamilyProfile.Slot, channel)).ToArray<DeviceIO>();

            case IoStyle.Family:
                // Outputs are numbered from 1 up to OutputCount, in the same way as inputs.
                return Enumerable.Range(1, OutputCount).Select(channel => new TreeNodeHelperMethodTree(ioFamilyProfile.Slot, channel)).ToArray<DeviceIO>();

            default:
                // Any IoStyle not handled above ends up here, so a new style needs its own case.
                throw new ArgumentOutOfRangeException();
            }
        }
    }
}
