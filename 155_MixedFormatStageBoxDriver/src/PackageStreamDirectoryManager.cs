/*
 * Builds the DeviceIO array for one IO family profile from channel counts set beforehand. Callers
 * set InputCount, OutputCount and OutputsHaveOwnership, then call BuildDeviceIO. The method
 * switches on the profile's IoStyle and creates one object per channel in the profile's slot.
 * Audio uses InputCount, while Network uses OutputCount.
 */
using System;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace PRIRORA.MixedFormatStageBox.Driver
{
    internal sealed class PackageStreamDirectoryManager : DeviceIOBuilder
    {
        private ushort inputCount;
        private ushort outputCount;
        /// <summary>
        /// Defaults to true, so Network profiles produce VectorSerializerDirectoryManager channels
        /// unless a caller clears this flag.
        /// </summary>
        private bool outputsHaveOwnership = true;

        public PackageStreamDirectoryManager()
        {

        }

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

        public bool OutputsHaveOwnership
        {
            get
            {
                return outputsHaveOwnership;
            }
            set
            {
                outputsHaveOwnership = value;
            }
        }

        public override DeviceIO[] BuildDeviceIO(IoFamilyProfile ioFamilyProfile)
        {
            switch (ioFamilyProfile.IoStyle)
            {
                case IoStyle.Unused:
                    // Unused is rejected explicitly; any IoStyle not listed falls to the default
                    // case and throws ArgumentOutOfRangeException instead.
                    throw new ArgumentException();
                case IoStyle.Audio:
                    // Channel numbers are 1-based: an InputCount of 3 yields channels 1, 2 and 3,
                    // and a count of 0 yields an empty array.
                    return (from channelNumber in Enumerable.Range(1, InputCount)
                        select new ServerDictionaryDirectoryManager(ioFamilyProfile.Slot, channelNumber)).ToArray<DeviceIO>();
                case IoStyle.Network:
                    // The ownership flag only picks the channel type; both branches number
                    // channels 1 to OutputCount in the same slot.
                    if (!OutputsHaveOwnership)
                    {
                        return (from channelNumber in Enumerable.Range(1, OutputCount)
                            select new ActivitySiteDirectoryManager(ioFamilyProfile.Slot, channelNumber)).ToArray<DeviceIO>();
                    }
                    else
                    {
                        return (from channelNumber in Enumerable.Range(1, OutputCount)
                            select new VectorSerializerDirectoryManager(ioFamilyProfile.Slot, channelNumber)).ToArray<DeviceIO>();
                    }
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
