/*
 * Base for builders that create a card's device IOs as one contiguous run and, for slots on
 * another host, register one stream per network component. Subclasses supply the signal type, the
 * first constructor value and summing count for ContiguousDeviceIOBuilder, and a start offset for
 * each IoStyle. BuildDeviceIO combines these values and checks the slot's host against the local
 * NetManager ID. When the host is not local, it calls RegisterStreams for each device IO it built.
 */
using System;
using PRIRORA.IODevice.Memory;
using PRIRORA.IOCard;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.IODevice;
using PRIRORA.RouterCard;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using System.Linq;


namespace RouterCard
{
    abstract class ServerTreeConditionInfo : DeviceIOBuilder
    {
        private IEnvironment environment;
        public abstract Signals ToggleMenuItemAndDisconnectNetwork
        {
            get;
        }
        public abstract ushort OpenXmlFileAndDisconnectNetwork { 
            get;
        }
        public abstract uint wrapperIDAndoptionsCollection
        {
            get;
        }
        /// <summary>
        /// Returns the start offset for an IoStyle; BuildDeviceIO narrows the result to ushort.
        /// </summary>
        protected abstract int SortStoreAndDisconnectNetwork(IoStyle ioStyle);
        protected ServerTreeConditionInfo(IEnvironment environment)
        {
            this.environment = environment;
        }

        /// <summary>
        /// The offset depends only on the profile's IoStyle, so every device IO built in one call
        /// uses the same offset.
        /// </summary>
        public override DeviceIO[] BuildDeviceIO(IoFamilyProfile ioFamilyProfile)
        {
            ushort offset = (ushort)(SortStoreAndDisconnectNetwork(ioFamilyProfile.IoStyle));
            var deviceIOs = new ContiguousDeviceIOBuilder(
                     OpenXmlFileAndDisconnectNetwork,
                     ToggleMenuItemAndDisconnectNetwork,
                     offset
                     )
            { SummingCount = wrapperIDAndoptionsCollection }.
                BuildDeviceIO(ioFamilyProfile);

            // Streams are registered only for slots whose host ID differs from the local ID; local
            // slots get plain device IOs.
            if (! IsLocalHost(ioFamilyProfile))
            {
                foreach (DeviceIO io in deviceIOs)
                {
                    RegisterStreams(io);
                }
            }
            return deviceIOs;

        }

        private bool IsLocalHost(IoFamilyProfile ioFamilyProfile)
        {
            // Reads environment, so BuildDeviceIO cannot run after Dispose(true) has cleared that
            // field.
            return environment.Services.Get<NetManager>().LocalID == ioFamilyProfile.Slot.Address.HostID;
        }

        /// <summary>
        /// Send IOs get OriginStreams on terminal 1 and Receive IOs get TerminalStreams on terminal
        /// 0. Both use the MADI protocol instance with each component's index and address. Unfitted
        /// throws InvalidOperationException, and any other style throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private void RegisterStreams(DeviceIO deviceIO)
        {
            HostID hostId = deviceIO.NetIO.Address.HostID;
            Func<PRIRORA.SolraLor.Domains.Component, Stream> createStream;

            switch (deviceIO.NetIO.IOStyle)
            {
                case IoStyle.Unfitted:
                    throw new InvalidOperationException();
                case IoStyle.Send:
                    createStream =
                       component => new OriginStream(hostId, this.ToggleMenuItemAndDisconnectNetwork,
                           new TerminalSpecifier(new Terminal(hostId, (short)1), (short)component.Index,
                                                 PRIRORA.Madi.MadiCommunicationsProtocol.Instance,
                                                 component.Address));
                    break;

                case IoStyle.Receive:
                    createStream =
                           component => new TerminalStream(hostId, this.ToggleMenuItemAndDisconnectNetwork,
                               new TerminalSpecifier(new Terminal(hostId, (short)0), (short)component.Index,
                                                     PRIRORA.Madi.MadiCommunicationsProtocol.Instance,
                                                     component.Address));
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }

            // Creates one stream per network component, in component order, and registers them all
            // in a single call.
            Stream[] streams = deviceIO.NetComponents.Select(createStream).ToArray();
            deviceIO.Components.Register(streams);
        }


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
