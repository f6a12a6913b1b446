/*
 * Builds the numbered input and output channels of a device from two counts set before the build.
 * Each request asks for one IO family: inputs give one channel per number from 1 to InputCount,
 * outputs one per number from 1 to OutputCount, both in the requested slot.
 */
using System;
using System.Linq;
using PRIRORA.DanteStageBox.Driver;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace PRIRORA.DanteStageBox.Driver
{
    internal sealed class PaneHelperActivityQueue : DeviceIOBuilder
    {
        private ushort inputCount;

        private ushort outputCount;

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

        public override DeviceIO[] BuildDeviceIO(IoFamilyProfile ioFamilyProfile)
        {
            switch (ioFamilyProfile.IoStyle)
            {
                case IoStyle.Input:
                    // With InputCount 3 this yields channels 1, 2 and 3; a count of 0 yields an
                    // empty array.
                    return Enumerable.Range(1, InputCount).Select((int number) => new EmulatorStackActivityQueue(ioFamilyProfile.Slot, number)).ToArray<DeviceIO>();
                case IoStyle.Output:
                    return Enumerable.Range(1, OutputCount).Select((int number) => new DialogTreeActivityQueue(ioFamilyProfile.Slot, number)).ToArray<DeviceIO>();
                // A profile with no IO style cannot be built and is rejected.
                case IoStyle.None:
                    throw new ArgumentException();
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
