/*
 * Turns an IoFamilyProfile into an array of DeviceIO by switching on its IoStyle. An Input profile
 * gets the channels from BuildInputChannels and an Output profile gets those from
 * BuildOutputChannels, both built for the profile's Slot. The non-generic base only carries the
 * InputCount and OutputCount settings, while derived classes supply the two typed channel
 * factories.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;

namespace PRIRORA.TempestDante.IODevice.Construction
{
    public abstract class AudioDeviceIOBuilder : DeviceIOBuilder
    {
        public ushort InputCount { get; set; }
        public ushort OutputCount { get; set; }
    }

    public abstract class AudioDeviceIOBuilder<TInputChannel, TOutputChannel> : AudioDeviceIOBuilder where TInputChannel : DanteDeviceIO where TOutputChannel : DanteDeviceIO
    {
        protected abstract IEnumerable<TInputChannel> BuildInputChannels(Slot slot);
        protected abstract IEnumerable<TOutputChannel> BuildOutputChannels(Slot slot);

        public override DeviceIO[] BuildDeviceIO(IoFamilyProfile ioFamilyProfile)
        {
            var slot = ioFamilyProfile.Slot;

            switch (ioFamilyProfile.IoStyle)
            {
                case NetworkTypes.RoutingAssignerArgs.IoStyle.None:
                    // An unset style is rejected; no channels are built for it.
                    throw new System.ArgumentException();
                case NetworkTypes.RoutingAssignerArgs.IoStyle.Input:
                    // ToArray runs the derived builder's sequence to the end here, so a lazy
                    // iterator is enumerated once per BuildDeviceIO call.
                    return BuildInputChannels(slot).ToArray();
                case NetworkTypes.RoutingAssignerArgs.IoStyle.Output:
                    return BuildOutputChannels(slot).ToArray();
                default:
                    // Only a value outside the three named styles, such as a cast integer, reaches
                    // this branch.
                    throw new System.ArgumentOutOfRangeException();
            }
        }
    }
}
