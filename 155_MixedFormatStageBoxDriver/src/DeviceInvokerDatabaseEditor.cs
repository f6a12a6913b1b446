/*
 * Creates the device IO objects for one family profile, numbering channels from 1. Inputs become
 * ServerStackDatabaseEditor instances and outputs become StreamDatabaseEditor instances, each
 * bound to the profile's slot. InputCount and OutputCount must be set before BuildDeviceIO is
 * called; left at zero, they give an empty array.
 */
using PRIRORA.IODevice;
using System;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.SolraLor;
using System.Linq;

namespace PRIRORA.MixedFormatStageBox.Driver
{
    internal sealed class DeviceInvokerDatabaseEditor : DeviceIOBuilder
    {
        private ushort inputCount;
        private ushort outputCount;

        public DeviceInvokerDatabaseEditor()
        {
        }

        public ushort InputCount
        {
            set { inputCount = value; }
            get { return inputCount; }
        }
        
        public ushort OutputCount
        {
            set { outputCount = value; }
            get { return outputCount; }
        }

        public override DeviceIO[] BuildDeviceIO(IoFamilyProfile ioFamilyProfile)
        {
            switch (ioFamilyProfile.IoStyle)
            {
                case IoStyle.None:
                    // A profile with no IO style is rejected rather than answered with an empty
                    // array.
                    throw new ArgumentException();
                
                case IoStyle.Input:
                    // With InputCount 3, this yields channels 1, 2 and 3 on the profile's slot.
                    return Enumerable.Range(1, InputCount)
                        .Select(number => new ServerStackDatabaseEditor(ioFamilyProfile.Slot, number))
                        .ToArray<DeviceIO>();
                    
                case IoStyle.Output:
                    return Enumerable.Range(1, OutputCount)
                        .Select(number => new StreamDatabaseEditor(ioFamilyProfile.Slot, number))
                        .ToArray<DeviceIO>();

                default:
                    // Any IoStyle value outside the three handled cases is reported as out of
                    // range.
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
