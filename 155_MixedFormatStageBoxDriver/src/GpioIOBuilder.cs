/*
 * Builds a slot's GPIO channels. The profile's IoStyle picks the channel kind: Sources gives input
 * objects numbered 1 to InputCount, and Sinks gives GpioOutputDriver objects numbered 1 to
 * OutputCount. Both kinds are built from the profile's Slot through a small factory, and each call
 * returns a new array.
 */
using System;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;

namespace PRIRORA.MixedFormatStageBox.Driver
{
    internal sealed class GpioIOBuilder : DeviceIOBuilder
    {
        private ushort inputCount;

        private ushort outputCount;

        public GpioIOBuilder() { }

        public ushort InputCount
        {
            get
            {
                return this.inputCount;
            }
            set
            {
                this.inputCount = value;
            }
        }

        public ushort OutputCount
        {
            get
            {
                return this.outputCount;
            }
            set
            {
                this.outputCount = value;
            }
        }

        /// <summary>
        /// A null profile throws NullReferenceException when IoStyle is read. A count of zero
        /// yields an empty array.
        /// </summary>
        public override PRIRORA.IODevice.DeviceIO[] BuildDeviceIO(IoFamilyProfile ioFamilyProfile)
        {
            var factory = new ProfileChannelFactory();
            factory.profile = ioFamilyProfile;
            switch (factory.profile.IoStyle)
            {
                case PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.None:
                    // None is rejected outright rather than returning an empty array.
                    throw new System.ArgumentException();
                case PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.Sources:
                    // Example: InputCount 3 gives an array of three inputs numbered 1, 2 and 3 on
                    // the profile's slot.
                    return Enumerable.ToArray<PRIRORA.IODevice.DeviceIO>(Enumerable.Select(Enumerable.Range(1, (int)this.InputCount), new Func<int,
                        TreeNodeEventArgsConditionSet>(factory.BuildInput)));
                case PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.Sinks:
                    return Enumerable.ToArray<PRIRORA.IODevice.DeviceIO>(Enumerable.Select(Enumerable.Range(1, (int)this.OutputCount), new Func<int,
                        GpioOutputDriver>(factory.BuildOutput)));
                default:
                    // Any IoStyle value other than None, Sources or Sinks ends up here.
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Carries the profile into the Select callbacks so that each number can be paired with the
        /// same Slot.
        /// </summary>
        private sealed class ProfileChannelFactory
        {
            public IoFamilyProfile profile;

            public ProfileChannelFactory() { }

            internal TreeNodeEventArgsConditionSet BuildInput(int number)
            {
                return new TreeNodeEventArgsConditionSet(this.profile.Slot, number);
            }

            internal GpioOutputDriver BuildOutput(int number)
            {
                return new GpioOutputDriver(this.profile.Slot, number);
            }
        }
    }
}
