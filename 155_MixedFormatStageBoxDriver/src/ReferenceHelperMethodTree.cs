using System;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using IoStyle = PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle;

namespace PRIRORA.MixedFormatStageBox.Driver
{
    /// <summary>
    /// Builds one channel entry per mixer channel for a given I/O family, so device updates list
    /// only the channels this device has.
    /// </summary>
    internal sealed class ReferenceHelperMethodTree : DeviceIOBuilder
    {
        private ushort inputCount;
        private ushort outputCount;
        /// <summary>
        /// Defaults to true, so outputs are built as ownership-capable channels unless a caller
        /// turns this off.
        /// </summary>
        private bool outputsHaveOwnership = true;

        public ReferenceHelperMethodTree()
        {
        }

        /// <summary>
        /// Gets or sets the number of device mixer inputs (e.g. re-send channels)
        /// </summary>
        public ushort InputCount
        {
            get { return this.inputCount; }
            set { this.inputCount = value; }
        }

        /// <summary>
        /// Gets or sets the number of device mixer outputs (e.g. intercom channels)
        /// </summary>
        public ushort OutputCount
        {
            get { return this.outputCount; }
            set { this.outputCount = value; }
        }

        /// <summary>
        /// If true then mixer outputs are device RX channels, e.g. intercom channels.
        /// If false then mixer outputs are device TX channels.
        /// </summary>
        public bool OutputsHaveOwnership
        {
            get { return this.outputsHaveOwnership; }
            set { this.outputsHaveOwnership = value; }
        }

        public override DeviceIO[] BuildDeviceIO(IoFamilyProfile ioFamilyProfile)
        {
            // We create a device IO channel instance for mixer inputs and outputs. NOTE that the channel
            // addresses start at 1.

            switch (ioFamilyProfile.IoStyle)
            {
                // A Tx-only family is never valid for this builder; callers must pass Rx or Both.
                case IoStyle.Tx:
                    throw new ArgumentException();
                case IoStyle.Rx:
                    // Range starts at 1 to match channel addressing, e.g. InputCount 4 yields
                    // channels 1 to 4; a count of 0 yields an empty array.
                    return Enumerable
                        .Range(1, this.InputCount)
                        .Select(channel => new MethodLayoutMethodTree(ioFamilyProfile.Slot, channel))
                        .ToArray<DeviceIO>();
                case IoStyle.Both:
                    // Both-style families carry the mixer outputs; the channel type depends on
                    // whether outputs take part in ownership.
                    if (!this.OutputsHaveOwnership)
                    {
                        return Enumerable
                            .Range(1, this.OutputCount)
                            .Select(channel => new NetworkScopeMethodTree(ioFamilyProfile.Slot, channel))
                            .ToArray<DeviceIO>();
                    }
                    return Enumerable
                        .Range(1, this.OutputCount)
                        .Select(channel => new XmlFileMethodTree(ioFamilyProfile.Slot, channel))
                        .ToArray<DeviceIO>();
                // Any IoStyle value outside Tx, Rx and Both is rejected rather than yielding an
                // empty list.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
