/*
 * Builds the device IO set for a slot and, when the slot is hosted elsewhere, attaches network
 * streams to each IO. BuildDeviceIO asks the subclass for a per-style count and hands construction
 * to a ContiguousDeviceIOBuilder configured from the subclass's abstract properties. IsLocalSlot
 * then compares the slot's host with the local network id, and only for remote slots does
 * RegisterRemoteStreams give every IO one stream per network component. The environment is kept
 * for the NetManager lookup and released on dispose.
 */
using System;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.Madi;
using PRIRORA.NetworkTypes;
using Connections = PRIRORA.SolraLor.Connections;


namespace RouterCard
{
    //------------------------------------------------------------------------------
    internal abstract class DriveHelperActivityQueue: DeviceIOBuilder
    {
        /// <summary>
        /// IsLocalSlot reaches NetManager through this, so BuildDeviceIO depends on it; it becomes
        /// null after Dispose(true).
        /// </summary>
        private IEnvironment   _environment;

        protected abstract int SaveDirectoryAndFindStore(RoutingAssignerArgs.IoStyle  ioStyle);


        public abstract ushort NavigateNodeAndFindStore
        {
            get;
        }

        public abstract uint lastPropStoreAndfirstUserData
        {
            get;
        }

        public abstract Signals HideLineAndFindStore
        {
            get;
        }



        //----------------------------------------------------------------------
        protected DriveHelperActivityQueue(IEnvironment environment)
        {
            _environment = environment;
        }



        //----------------------------------------------------------------------
        public override DeviceIO[] BuildDeviceIO(IoFamilyProfile ioFamilyProfile)
        {
            // The subclass's count for this IO style is narrowed to ushort; a subclass that throws
            // here for a style it rejects stops the build before any IO is created.
            var size = (ushort) SaveDirectoryAndFindStore(ioFamilyProfile.IoStyle);

            var deviceIOBuilder = new ContiguousDeviceIOBuilder(
                NavigateNodeAndFindStore,
                HideLineAndFindStore,
                size)
            {
                SummingCount = lastPropStoreAndfirstUserData
            };

            var ios = deviceIOBuilder.BuildDeviceIO(ioFamilyProfile);

            // Streams are added only for remote slots; IOs on the local host are returned exactly
            // as the contiguous builder made them.
            if (!IsLocalSlot(ioFamilyProfile))
            {
                foreach (var deviceIO in ios)
                {
                    RegisterRemoteStreams(deviceIO);
                }
            }

            return ios;
        }



        //----------------------------------------------------------------------
        private bool IsLocalSlot(IoFamilyProfile ioFamilyProfile)
        {
            if ( _environment.Services.Get<NetManager>().LocalId == ((Domain) ioFamilyProfile.Slot).Address.HostID )
            {
                return true;
            }

            return false;
        }



        //----------------------------------------------------------------------
        private void RegisterRemoteStreams(DeviceIO deviceIO)
        {
            // Host id of the device's own domain address, used both as the stream's host and as
            // the host of its terminal.
            var localHost = ((Domain) deviceIO.NetIO).Address.HostID;

            Func<Component, Stream> getStream;

            switch (deviceIO.NetIO.IOStyle)
            {
                // Source IOs have no stream mapping and throw; Destination gets an OriginStream on
                // terminal 1, Duplex a TerminalStream on terminal 0.
                case RoutingAssignerArgs.IoStyle.Source:
                    throw new InvalidOperationException();
                case RoutingAssignerArgs.IoStyle.Destination:
                    getStream = component => new OriginStream(
                        localHost,
                        HideLineAndFindStore,
                        new TerminalSpecifier(
                            new Connections.Terminal(localHost, 1),
                            (short) ((Domain) component).Index,
                            MadiCommunicationsProtocol.Instance,
                            ((Domain) component).Address));

                    break;
                case RoutingAssignerArgs.IoStyle.Duplex:
                    getStream = component => new TerminalStream(
                        localHost,
                        HideLineAndFindStore,
                        new TerminalSpecifier(
                            new Connections.Terminal(localHost, 0),
                            (short) ((Domain) component).Index,
                            MadiCommunicationsProtocol.Instance,
                            ((Domain) component).Address));
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // One stream per network component, in component order, each carrying that component's
            // domain index (as short) and its address.
            var streams = deviceIO.NetComponents.Select(getStream).
                                   ToArray();

            deviceIO.Components.Register(streams);
        }



        //----------------------------------------------------------------------
        protected override void Dispose(bool disposing)
        {
            // The try/finally makes base.Dispose run even if clearing the field throws.
            try
            {
                if (disposing)
                {
                    _environment = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }



    }
    //------------------------------------------------------------------------------
}
