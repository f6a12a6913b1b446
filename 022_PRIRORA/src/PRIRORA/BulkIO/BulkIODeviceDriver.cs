/*
 * Abstract base for bulk I/O device drivers that must live on a BulkIODevicesHost. When the
 * environment changes it registers device permissions and then asks the net manager's redirector
 * to map device channel addresses onto the host's MADI domain addresses, separately for receive
 * and transmit. Integration registers TDM connections and one static streaming node holding every
 * stream found on the device's I/O; a change of signal flows refreshes permissions and
 * connections. Redirection leans on the host type check in the constructor, since it reads the
 * host's input and output domains.
 */
namespace PRIRORA.BulkIO
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using PRIRORA.IODevice;
    using SolraLor;
    using SolraLor.Domains;
    using PRIRORA.RoutingEngine;
    using PRIRORA.RoutingEngine.Streaming;
    using UtilsLib;

    public abstract class BulkIODeviceDriver : DeviceDriverBase
    {
        public const short InputConnectionPortNumber = 0;
        public const short OutputConnectionPortNumber = 1;

        protected BulkIODeviceDriver(IHostsDevices host) : base(host)
        {
            // Rejects any other host type up front, because RedirectBulkIOToHostIO casts Host to
            // BulkIODevicesHost to reach its domains.
            if (!(host is BulkIODevicesHost))
                throw new ArgumentException("Incompatible host; must be " + typeof(BulkIODevicesHost) + " but is " + host.GetType());
        }

        public override string DeviceId
        {
            get
            {
                var host = Host;
                if (host != null)
                {
                    // Both parts are one-based: host Id 0 with IndexOnHost 2 gives "1 3"; with no
                    // host the default id is returned.
                    return string.Format("{0} {1}", host.Id + 1, IndexOnHost + 1);
                }
                return DefaultDeviceId;
            }
        }

        protected abstract string BulkIOName { get; }

        protected abstract DeviceIOCollection BulkDeviceIO { get; }

        public SubHost BulkIOSubHost { get; protected set; }

        protected override void HandleEnvironmentChanged()
        {
            Trace.TraceEvent(TraceEventType.Start, 0, "HandleEnvironmentChanged \"{0}\"", this);
            try
            {
                // Base handling runs first; with no environment nothing else happens, and a
                // permission registration failure throws before any redirection starts, while the
                // Stop trace still runs from finally.
                base.HandleEnvironmentChanged();

                var envi = Environment;
                if (envi == null)
                    return;

                var permissionsConfiguration = new PRIRORA.IODevice.DevicePermissionsConfiguration(this);
                if (!permissionsConfiguration.RegisterPermissions(envi))
                {
                    throw new System.ApplicationException(string.Format("Failed to register permissions for \"{0}\"", this));
                }

                RedirectBulkIOToHostIO(envi);
            }

            finally
            {
                Trace.TraceEvent(TraceEventType.Stop, 0, "HandleEnvironmentChanged \"{0}\"", this);
            }
        }

        protected virtual void RedirectBulkIOToHostIO(IEnvironment environment)
        {
            var bnsIo = BulkDeviceIO;
            // Each missing prerequisite ends redirection quietly; only a missing host or empty
            // signal flows also trace a warning.
            if (bnsIo == null)
                return;

            var netHostDomains = environment.Services.Get<NetManager>().Domains;
            if (netHostDomains == null)
                return;

            var bulkIodh = Host as BulkIODevicesHost;
            if (bulkIodh == null)
            {
                Trace.TraceEvent(TraceEventType.Warning, 0, "RedirectIOToHostIO \"{0}\" has no host", this);
                return;
            }
            var signalFlows = SignalFlows;
            // Zero means no flag is set, so there is no direction to redirect.
            if (signalFlows == 0)
            {
                Trace.TraceEvent(TraceEventType.Warning, 0, "RedirectIOToHostIO \"{0}\" has no signal flows to or from the host", this);
                return;
            }

            var redirectManager = netHostDomains.Redirector;
            // Receive maps device inputs onto the host input domains and transmit maps outputs
            // onto output domains; with both flags set, two separate redirection sets are started.
            if (signalFlows.HasFlag(SignalFlows.Rx))
                redirectManager.StartRedirection(this.BuildRedirections(bnsIo.Inputs, bulkIodh.InputDomains));
            if (signalFlows.HasFlag(SignalFlows.Tx))
                redirectManager.StartRedirection(this.BuildRedirections(bnsIo.Outputs, bulkIodh.OutputDomains));
        }

        private Dictionary<Address, Address> BuildRedirections(IEnumerable<DeviceIO> deviceIos, IEnumerable<Domain> hostDomains)
        {
            // Each device on the host owns a block of 32 host domains, so IndexOnHost 2 skips 64
            // domains and its first channel lands on domain 64. Zip stops at the shorter sequence,
            // so surplus channels or domains are left unmapped.
            int skipCount = IndexOnHost * 32;
            IEnumerable<global::BulkIO.DomainChannelPair<Domain, Component>> pairs = hostDomains.Skip(skipCount)
                .Zip(deviceIos.SelectMany(io => io.NetComponents),
                     (netHostDomain, netComponent) => new global::BulkIO.DomainChannelPair<Domain, Component>(netHostDomain, netComponent));
            // Keys are device channel addresses and values host domain addresses; ToDictionary
            // throws if two channels share an address.
            Dictionary<Address, Address> redirections = pairs.ToDictionary(pair => pair.deviceChannel.Address, pair => pair.hostDomain.Address);
            return redirections;
        }

        public override bool IntegrateIntoEnvironment(IEnvironment environment)
        {
            // A base failure returns false before anything is registered, whereas later failures
            // throw ApplicationException instead of returning false.
            if (!base.IntegrateIntoEnvironment(environment))
                return false;

            var directionType = new TdmDeviceConnections(this);
            if (!directionType.RegisterConnections(environment))
                throw new System.ApplicationException("Failed to register device driver's connection(s)");

            // RegisterSignalStreaming reports false only when there is no environment.
            if (!this.RegisterSignalStreaming())
            {
                throw new System.ApplicationException("Failed to configure bulk I/O device driver's signal streaming");
            }

            return true;
        }

        protected override void HandleSignalFlowsChanged()
        {
            base.HandleSignalFlowsChanged();

            var envi = Environment;
            // Without an environment there is nothing to refresh, so the base handling alone
            // applies.
            if (envi != null)
            {
                var permissionsConfiguration = new PRIRORA.IODevice.DevicePermissionsConfiguration(this);
                permissionsConfiguration.RefreshPermissions(envi);

                var directionType = new TdmDeviceConnections(this);
                directionType.RefreshConnections(envi);
            }
        }

        private bool RegisterSignalStreaming()
        {
            var envi = Environment;
            if (envi == null)
                return false;
            // Walks the inputs and outputs of every DeviceIO collection, skips null entries and
            // I/Os without a Stream[] component, and flattens all their streams into one array.
            Stream[] instances = (from io in DeviceIOCollections.ToArray().SelectMany(collection => Enumerables.Flatten(new IEnumerable<DeviceIO>[] { collection.Inputs, collection.Outputs }).WhereNotNull())
                                  select io.Components.Get<Stream[]>()).WhereNotNull().SelectMany(streams => streams).ToArray();
            var router = envi.Services.Get<Router>();
            // All collected streams go into a single static node built for NetHost, which is
            // registered with the router's stream handler.
            router.RouteStreamer.RegisterStreamingNode(envi.Services.Get<StaticStreamingNode.Factory>().BuildNode(NetHost, instances));
            return true;
        }
    }
}
