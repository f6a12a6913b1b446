/*
 * Builds the GPIO device IO objects for a slot from an IO family profile, choosing the channel
 * type by the profile's IO style. The InputCount and OutputCount values must be set before
 * BuildDeviceIO is called, because each one is the number of objects its branch creates. Channels
 * are numbered from 1 and share the profile's slot. A None style or any unknown style throws
 * instead of returning objects.
 */
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;

using System;
using System.Linq;

using PRIRORA.MixedFormatStageBox.Driver;


namespace PRIRORA.MixedFormatStageBox.Driver
{
    /// <summary>
    /// Builds the GPIO <see cref="DeviceIO"/> objects of the hardware device. With <c>IoStyle.Single</c> one
    /// object is built per input, with <c>IoStyle.Multiple</c> one object is built per output.
    /// </summary>
    internal sealed class StubSetGroupAttribute : DeviceIOBuilder
    {
        // The underlying member variables for the public properties.
        private ushort inputCount;
        /// <summary>
        /// Defaults to 0, which makes the Multiple branch return an empty array.
        /// </summary>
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
                case RoutingAssignerArgs.IoStyle.None:
                    {
                        // A profile with no IO style has nothing to build, so it is rejected as a
                        // bad argument.
                        throw new ArgumentException();
                    }

                case RoutingAssignerArgs.IoStyle.Single:
                    {
                        // Numbers start at 1, so an InputCount of 3 yields channels 1, 2 and 3; a
                        // count of 0 gives an empty array, and the ushort range of up to 65535
                        // cannot overflow the int range.
                        return Enumerable.Range(1, this.InputCount).Select<int, DatabaseScopeGroupAttribute>(number => new DatabaseScopeGroupAttribute(ioFamilyProfile.Slot, number)).ToArray<DeviceIO>();
                    }

                case RoutingAssignerArgs.IoStyle.Multiple:
                    {
                        // Builds BookmarkInfoGroupAttribute channels, whose own domains builder
                        // also uses the Multiple style.
                        return Enumerable.Range(1, this.OutputCount).Select<int, BookmarkInfoGroupAttribute>(number => new BookmarkInfoGroupAttribute(ioFamilyProfile.Slot, number)).ToArray<DeviceIO>();
                    }

                default:
                    {
                        // Any other value, such as an undefined integer cast to the enum, is
                        // reported as out of range.
                        throw new ArgumentOutOfRangeException();
                    }
            }
        }
    }
}
