/*
 * Exposes a per-session remote service through which a client removes hosts that are not online
 * and renames domains. Each operation reads the shared domains and hosts managers through static
 * properties, tags the current thread with a debug name for the call's duration, and traces the
 * change it makes. Any exception is logged as an error and turned into a neutral result, either
 * false or an empty array. The nested descriptor is exported through MEF composition and pairs the
 * class with its contract.
 */
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Hosts;
using PRIRORA.SolraLor.Remote;
using PRIRORA.SolraLor.Remote.Domains;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using Debug = System.Diagnostics.Debug;
using SystemException = System.SystemException;
using System.ServiceModel;
using System.ComponentModel.Composition;
using PRIRORA.RemotingFramework;
using PRIRORA.NetworkUtils.Platform;
using System.Linq;
using System;
using System.IO.Compression;
using System.Diagnostics;
using System.Collections.Concurrent;


namespace PRIRORA.SolraLor.NetworkClientServices {
#pragma warning disable 1591

    // DomainsManagementService provides the ability to remotely manage the Domains and the Hosts within a IOService.

    [ServiceBehavior(InstanceContextMode=InstanceContextMode.PerSession)]
    internal sealed class DomainsManagementService : KeepAliveService, IDomainsManagementService {

        [Export(typeof(PRIRORA.RemotingFramework.IDescribesService))] private class Descriptor : PRIRORA.RemotingFramework.ServiceDescriptor<DomainsManagementService, IDomainsManagementService> { }

        public const int ServiceVersion = 1;

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("DomainsManagementService", SourceLevels.Information);


        /// <summary>
        /// Resolved from the singleton on every access rather than cached, so each call uses
        /// whatever managers it holds at that moment.
        /// </summary>
        private static DomainsManager Domains {

            get { return TextFileLoaderDriveConverter.Instance.DisableStream.Domains; }

        }


        private static HostsManager Hosts {

            get { return TextFileLoaderDriveConverter.Instance.DisableStream.Hosts; }

        }


        // Implementation

        int IDomainsManagementService.DomainsManagementServiceVersion() { return ServiceVersion; }


        bool IDomainsManagementService.DeleteOfflineHost(HostID hostId) {
            try {
                // The finally block clears this name on every exit path, including the early
                // returns.
                ThreadManager.AddAndSetDebugName("DomainsManagementService.DeleteOfflineHost");
                var host = Domains.GetDomain(new Address(hostId));
                // An unknown host or one whose status is Online yields false without
                // deregistering anything.
                if (host == null || host.NetStatus == NetworkStatus.Online) return false;
                trace.TraceEvent(TraceEventType.Information, 0, "Deleting offline host \"{0}\".", host.Name);
                // Any() yields true only if Deregister reports at least one domain removed for the
                // single address.
                return Domains.Deregister(new[] { host.Address }).Any();
            } catch (Exception e) {
                trace.TraceEvent(TraceEventType.Error, 0, $"DeleteOfflineHost: Encountered exception {e}");
            } finally { ThreadManager.ClearDebugName(); }

            // Reached only after an exception, and returns false.
            return default;
        }


        Address[] IDomainsManagementService.PurgeOfflineHosts() {
            try {
                ThreadManager.AddAndSetDebugName("DomainsManagementService.PurgeOfflineHosts");
                // Selects every host whose status is not Online.
                var deletableHosts = Hosts.AllHosts.Where(x => x.NetStatus != NetworkStatus.Online).ToArray();
                // Returning early skips both the trace and an empty Deregister call.
                if (deletableHosts.Length == 0) return Array.Empty<Address>();
                trace.TraceEvent(TraceEventType.Information, 0, "Deleting offline hosts {0}.", deletableHosts.Select(host => host.Name).AsString(false, true, " ", null, null));
                var hosts = deletableHosts.Select(host => host.Address).ToArray();
                // Returns the addresses of the domains that Deregister reports, which may be fewer
                // than the addresses passed in.
                return Domains.Deregister(hosts).Select(domain => domain.Address).ToArray();
            } catch (Exception x) {
                trace.TraceEvent(TraceEventType.Error, 0, $"PurgeOfflineHosts: Encountered exception: {x}");
            } finally { ThreadManager.ClearDebugName(); }

            // Reached only after an exception, so a failed purge looks the same to the caller as
            // one with nothing to delete.
            return Array.Empty<Address>();
        }


        bool IDomainsManagementService.SetDomainName(Address address, string name) {
            try {
                ThreadManager.AddAndSetDebugName("DomainsManagementService.SetDomainName");
                var domain = Domains.GetDomain(address);
                if (domain == null) return false;
                // Looks up the current name before it is overwritten, so the trace shows both the
                // old and the new value.
                var oldDn = Domains.Lookup(domain.Address);
                trace.TraceEvent(TraceEventType.Information, 0, "Setting domain {0} name to \"{1}\".", oldDn, name);
                domain.Name = name;
                // Reading the name back means the result is false whenever the setter leaves a
                // value other than the one requested.
                return domain.Name == name;
            } catch (Exception x) {
                trace.TraceEvent(TraceEventType.Error, 0, $"SetDomainName: Encountered exception: {x}");
            } finally { ThreadManager.ClearDebugName(); }

            return default;
        }
    }
}
