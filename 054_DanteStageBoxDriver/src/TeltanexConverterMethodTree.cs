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
    /// <summary>A driver device io builder.</summary>
    internal sealed class TeltanexConverterMethodTree : AudioDeviceIOBuilder
    {
        /// <summary>
        /// These channel ranges are passed to every input channel built for a Primary profile.
        /// </summary>
        readonly DanteChannelRanges channelRanges;

        /// <summary>Initializes a new instance of the <see cref="TeltanexConverterMethodTree"/> class.</summary>
        /// <param name="ranges">The channel ranges.</param>
        public TeltanexConverterMethodTree(DanteChannelRanges ranges)
        {
            channelRanges = ranges;
        }

        /// <summary>Builds the device input/output components based on the specified IO family profile.</summary>
        /// <param name="ioFamilyProfile">The IO family profile to use for building the device input/output components.</param>
        /// <returns>The built device input/output components.</returns>
        public override DeviceIO[] BuildDeviceIO(IoFamilyProfile ioFamilyProfile)
        {
            var slot = ioFamilyProfile.Slot;

            // Hydro and unknown styles throw different exception types. A caller that handles one
            // of them will not catch the other.
            switch (ioFamilyProfile.IoStyle)
            {
            case IoStyle.Hydro:
                throw new ArgumentException();

            case IoStyle.Primary:
                // The builder's InputCount decides how many input channels are created. Each
                // channel also receives the channel ranges.
                return IconSetMethodTree.DeletePaneAndPublishLine(slot, InputCount, channelRanges).Cast<DeviceIO>().ToArray();

            case IoStyle.Family:
                // Family profiles return an empty array instead of throwing, so this builder has
                // no outputs.
                return new DeviceIO[0];

            default:
                throw new ArgumentOutOfRangeException();
            }
        }
    }
}
