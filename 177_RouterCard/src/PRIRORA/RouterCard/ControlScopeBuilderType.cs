/*
 * Builds a contiguous run of device I/Os for a slot; subclasses supply the terminal count,
 * components per I/O, signal type and summing count. When the slot's host differs from the local
 * network manager's ID, each built I/O then gets one stream per network component, registered on
 * its components.
 */
using System;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Madi;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RoutingEngine.Streams;

namespace PRIRORA.RouterCard
{
    abstract class ControlScopeBuilderType : DeviceIOBuilder
    {
        private IEnvironment environment;

        protected ControlScopeBuilderType(IEnvironment environment)
        {
            this.environment = environment;
        }

        /// <summary>
        /// The IoStyle sets the terminal count through the subclass, so a style the subclass
        /// rejects throws here before anything is built.
        /// </summary>
        public override DeviceIO[] BuildDeviceIO(IoFamilyProfile ioFamilyProfile)
        {
            ushort termCount = (ushort) GetTerminalCount(ioFamilyProfile.IoStyle);

            var subBuilder = new ContiguousDeviceIOBuilder(ComponentsPerIO,
                SignalType, termCount)
            {
                SummingCount = IoSummingCount,
            };

            var deviceIos = subBuilder.BuildDeviceIO(ioFamilyProfile);

            if (!IsLocalSlot(ioFamilyProfile))
            {
                foreach (var deviceIo in deviceIos)
                {
                    RegisterStreams(deviceIo);
                }
            }

            return deviceIos;
        }

        public abstract Signals SignalType { get; }
        public abstract ushort ComponentsPerIO { get; }
        public abstract uint IoSummingCount { get; }

        /// <summary>
        /// Compares the local NetManager's ID with the host ID of the slot's domain address; the
        /// slot must be a Domain or the cast throws.
        /// </summary>
        private bool IsLocalSlot(IoFamilyProfile ioFamilyProfile)
        {
            return environment.Services.Get<NetManager>().LocalID ==
                   ((Domain) ioFamilyProfile.Slot).Address.HostID;
        }

        protected abstract int GetTerminalCount(IoStyle ioStyle);

        /// <summary>
        /// Builds one stream per network component. Source I/Os get OriginStreams on terminal 1 and
        /// Destination I/Os get TerminalStreams on terminal 0, each addressed by the component's
        /// domain index and address over the MADI protocol. Origin and any other style throw before
        /// a stream is made.
        /// </summary>
        private void RegisterStreams(DeviceIO deviceIO)
        {
            Func<Component, Stream> fp;
            var hostId = ((Domain) deviceIO.NetIO).Address.HostID;

            switch (deviceIO.NetIO.IOStyle)
            {
                case IoStyle.Origin:
                    throw new InvalidOperationException();
                case IoStyle.Source:
                    fp = component =>
                    {
                        var terminal = new Terminal(hostId, 1);

                        var specifier = new TerminalSpecifier(terminal,
                            (short)((Domain)component).Index, MadiCommunicationsProtocol.Instance,
                            ((Domain)component).Address);
   
                        return new OriginStream(hostId, SignalType, specifier);
                    };
                    break;
                case IoStyle.Destination:
                    fp = component =>
                    {
                        var terminal = new Terminal(hostId, 0);
                        var specifier = new TerminalSpecifier(terminal,
                            (short)((Domain)component).Index, MadiCommunicationsProtocol.Instance,
                            ((Domain)component).Address);
                        return new TerminalStream(hostId, SignalType, specifier);
                    };
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // ToArray creates every stream before Register is called.
            var streams = deviceIO.NetComponents.Select(fp).ToArray();
            deviceIO.Components.Register(streams);
        }

        /// <summary>
        /// Drops the environment reference, with the base dispose in finally so the base class is
        /// disposed whatever happens here.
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
