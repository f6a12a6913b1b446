/*
 * Builds the channel objects for one slot of a stage box from an IO family profile. A receive
 * profile gets one MemoryActivityService per input channel and a transmit profile gets one
 * ConnectionTokenActivityService per output channel, each bound to the profile's slot and the
 * importer's ParameterRangeBuilder. Set InputCount and OutputCount before calling BuildDeviceIO,
 * because they decide how many channels are built.
 */
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.UtilsLib;
using System;
using System.Linq;
using PRIRORA.MixedFormatStageBox;

namespace PRIRORA.MixedFormatStageBox.Driver
{
    internal sealed class ActivitySiteActivityService : DeviceIOBuilder
    {
        private ResourceImporter resourceImporter;
        private ushort inputCount;
        private ushort outputCount;

        public ActivitySiteActivityService(ResourceImporter resourceImporter)
        {
            this.resourceImporter = resourceImporter;
        }

        public ushort InputCount
        {
            get { return inputCount; }
            set { inputCount = value; }
        }

        public ushort OutputCount
        {
            get { return outputCount; }
            set { outputCount = value; }
        }

        /// <summary>
        /// Example: with InputCount 4, a Receive profile yields channels 1, 2, 3 and 4, and a count
        /// of 0 yields an empty array. Unknown throws ArgumentException, and any style not listed
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        public override DeviceIO[] BuildDeviceIO(IoFamilyProfile ioFamilyProfile)
        {
            switch(ioFamilyProfile.IoStyle)
            {
                case RoutingAssignerArgs.IoStyle.Unknown:
                    throw new ArgumentException();

                case RoutingAssignerArgs.IoStyle.Receive:
                    // Channel numbers are one-based, running from 1 to the count inclusive.
                    return Enumerable.Range(1, InputCount)
                        .Select(channel => new MemoryActivityService(ioFamilyProfile.Slot, channel,resourceImporter.ParameterRangeBuilder)).ToArray();

                case RoutingAssignerArgs.IoStyle.Transmit:
                    return Enumerable.Range(1, OutputCount)
                        .Select(channel => new ConnectionTokenActivityService(ioFamilyProfile.Slot, channel,resourceImporter.ParameterRangeBuilder)).ToArray();

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        protected override void Dispose(bool canDisposeManagedResources)
        {
            // The finally block makes sure the base class disposes even if clearing the importer
            // fails.
            try
            {
                if (canDisposeManagedResources)
                {
                    resourceImporter = null;
                }
            }
            finally
            {
                base.Dispose(canDisposeManagedResources);
            }
        }
    }
}
