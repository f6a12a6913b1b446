/*
 * Builds a contiguous block of device IOs for one GPIO signal, with the signal, start index,
 * summing count and per-style count supplied by subclasses. For slots on another host it also
 * registers one stream per net component. The builder reads the environment's NetManager on every
 * build, so BuildDeviceIO must run before Dispose clears it.
 */
using System;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.Madi;

namespace RouterCard
{
    internal abstract class GpioDeviceIOBuilder : DeviceIOBuilder
    {
        public abstract Signals Signal { get; }
        public abstract ushort StartIndex { get; }
        public abstract uint DeviceSummingCount { get; }

        protected abstract int GetDeviceIOCount(IoStyle ioStyle);
        private IEnvironment environment;

        protected GpioDeviceIOBuilder(IEnvironment environment)
        {
            this.environment = environment;
        }

        public override DeviceIO[] BuildDeviceIO(IoFamilyProfile ioFamilyProfile)
        {
            // The count is cast to ushort, so a subclass count above 65535 would wrap.
            ushort length = (ushort)GetDeviceIOCount(ioFamilyProfile.IoStyle);

            ContiguousDeviceIOBuilder deviceIOBuilder = new ContiguousDeviceIOBuilder(
                StartIndex,
                Signal,
                length)
            { SummingCount = DeviceSummingCount };

            DeviceIO[] deviceIOs = deviceIOBuilder.BuildDeviceIO(ioFamilyProfile);

            // Streams are added only when the slot's host ID differs from the local NetManager ID,
            // so a slot on the local host gets bare device IOs.
            if (!IsLocalSlot(ioFamilyProfile))
                foreach (DeviceIO deviceIO in deviceIOs)
                    RegisterStreams(deviceIO);

            return deviceIOs;
        }

        private bool IsLocalSlot(IoFamilyProfile ioFamilyProfile)
        {
            return environment.Services.Get<NetManager>().LocalId == ioFamilyProfile.Slot.Address.HostID;
        }

        private void RegisterStreams(DeviceIO deviceIO)
        {
            var host = deviceIO.NetIO.Address.HostID;

            Func<Component, Stream> getStreamFunc;
            // Out builds an OriginStream on terminal 1 and In builds a TerminalStream on terminal
            // 0; each uses the component's index and address. Off throws, so a device IO with no
            // direction cannot reach registration.
            switch (deviceIO.NetIO.IOStyle)
            {
                case IoStyle.Off:
                    throw new InvalidOperationException();
                case IoStyle.Out:
                    getStreamFunc = domain =>
                        new OriginStream(host, Signal,
                            new TerminalSpecifier(new Terminal(host, (short)1), (short)domain.Index,
                                MadiCommunicationsProtocol.Instance, domain.Address));
                    break;
                case IoStyle.In:
                    getStreamFunc = domain =>
                        new TerminalStream(host, Signal,
                            new TerminalSpecifier(new Terminal(host, (short)0), (short)domain.Index,
                                MadiCommunicationsProtocol.Instance, domain.Address));
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // Streams are created in the same order as NetComponents, one per component.
            Stream[] outStreams = deviceIO.NetComponents.Select(getStreamFunc).ToArray();
            deviceIO.Components.Register(outStreams);
        }

        /// <summary>
        /// The environment is dropped only on explicit disposal, and the base dispose runs even if
        /// that step throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    environment = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}
