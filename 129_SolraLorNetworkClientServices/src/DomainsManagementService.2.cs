using System;
using System.Linq;
using System.Diagnostics;
using System.ServiceModel;

using System.ComponentModel.Composition;

using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Remote.Labelling;
using PRIRORA.SolraLor.Remote.Domains;

using PRIRORA.RemotingFramework;
using PRIRORA.NetworkUtils.Platform;

using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Hosts;

using static System.Diagnostics.Debug;

namespace PRIRORA.SolraLor.NetworkClientServices
{
    /// <summary>
    /// An injectable service object intended to support domain management tasks.
    /// </summary>
    [ServiceBehavior( InstanceContextMode = InstanceContextMode.PerSession )]
    internal sealed class DomainsManagementService : KeepAliveService, IDomainsManagementService
    {
        /// <summary>
        /// Defines the version number for this service.
        /// </summary>
        public const int ServiceVersion = 1;

        /// <summary>
        /// Provides the source for tracing for the <see cref="DomainsManagementService"/> service functions.
        /// </summary>
        static readonly SeverityTraceSource traceSource = new SeverityTraceSource( "DomainsManagementService", SourceLevels.Information );

        /// <summary>
        /// Gets the domains manager.
        /// </summary>
        /// <value> The domains manager. </value>
        static DomainsManager Domains
        {
            get
            {
                // Debug-only assertion; in release a missing context throws and the calling
                // method's catch returns a failure value.
                Assert( DatabaseContextActivityQueue.Instance != null && DatabaseContextActivityQueue.Instance.ReplaceStub != null );

                return DatabaseContextActivityQueue.Instance.ReplaceStub.Domains;
            }
        }

        /// <summary>
        /// Gets the hosts manager.
        /// </summary>
        /// <value> The hosts manager. </value>
        static HostsManager Hosts
        {
            get
            {
                Assert( DatabaseContextActivityQueue.Instance != null && DatabaseContextActivityQueue.Instance.ReplaceStub != null );

                return DatabaseContextActivityQueue.Instance.ReplaceStub.Hosts;
            }
        }

        /// <summary>
        /// Retrieves the version number of the <see cref="IDomainsManagementService"/> service.
        /// </summary>
        /// <returns> An <c>Int32</c> greater than zero indicating the service version number. </returns>
        int IDomainsManagementService.DomainsManagementServiceVersion()
        {
            return ServiceVersion;
        }

        /// <summary>
        /// Attempt to delete an offline host.
        /// </summary>
        /// <param name="hostId"> The ID of the host to be deleted. </param>
        /// <returns> <c>true</c> if the host was removed from the network.  <c>false</c> otherwise or if an exception was thrown. </returns>
        bool IDomainsManagementService.DeleteOfflineHost( HostID hostId )
        {
            try
            {
                ThreadManager.AddAndSetDebugName( "DomainsManagementService.DeleteOfflineHost" );

                // The host ID is wrapped in an address so the host is looked up through the
                // domains manager.
                var domain = Domains.GetDomain( new Address( hostId ) );
                // An unknown host and an online host are both refused with false, so only offline
                // hosts can be deleted.
                if ( domain == null || domain.NetStatus == NetworkStatus.Online )
                {
                    return false;
                }

                traceSource.TraceInformation( "Deleting offline host \"{0}\".", domain.Name );

                // Succeeds if deregistration removed at least one domain.
                return Domains.Deregister( domain.Address ).Any();
            }
            catch ( Exception e )
            {
                traceSource.TraceError( $"DeleteOfflineHost: Encountered exception {e}" );
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }

            return false;
        }

        /// <summary>
        /// Attempt to purge all offline hosts from the network.
        /// </summary>
        /// <returns> An array of addresses which identify the offline hosts that were removed from the network. </returns>
        Address[] IDomainsManagementService.PurgeOfflineHosts()
        {
            try
            {
                ThreadManager.AddAndSetDebugName( "DomainsManagementService.PurgeOfflineHosts" );

                // Every non-online status counts as offline, so a status other than the two named
                // here would also be purged.
                var offlineDevices = Hosts.AllHosts.Where( h => h.NetStatus != NetworkStatus.Online ).ToArray();
                // With no offline hosts, an empty array is returned without calling deregister.
                if ( offlineDevices.Length == 0 )
                {
                    return Array.Empty<Address>();
                }

                traceSource.TraceInformation( "Deleting offline hosts {0}.", offlineDevices.Select( h => h.Name ).AsString() );

                // The returned addresses come from what deregistration actually removed, which may
                // be fewer than the hosts selected.
                return Domains.Deregister( offlineDevices.Select( h => h.Address ).ToArray() ).Select( d => d.Address ).ToArray();
            }
            catch ( Exception e )
            {
                traceSource.TraceError( $"PurgeOfflineHosts: Encountered exception: {e}" );
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }

            // An exception also yields an empty array, so callers cannot distinguish it from there
            // being nothing to purge.
            return Array.Empty<Address>();
        }

        /// <summary>
        /// Modify the name of the domain at the given <paramref name="address"/>.
        /// </summary>
        /// <param name="address"> The unique address used to look up the domain. </param>
        /// <param name="name"> The new name to set the target domain to. </param>
        /// <returns> <c>true</c> if the target domain was modified accordingly.  Otherwise <c>false</c>. </returns>
        /// <remarks> Domain names should be unique throughout the network.  It is an error to attempt to set a domain name to a value which has been used by another already registered domain.  If the <paramref name="address"/> fails to represent a valid domain, this will also return <c>false</c>. </remarks>
        bool IDomainsManagementService.SetDomainName( Address address, string name )
        {
            try
            {
                ThreadManager.AddAndSetDebugName( "DomainsManagementService.SetDomainName" );

                var domain = Domains.GetDomain( address );
                if ( domain == null )
                {
                    return false;
                }

                // The old name is captured before the assignment so the trace shows both the old
                // and new values.
                DomainName old = Domains.Lookup( domain.Address );

                traceSource.TraceInformation( "Setting domain {0} name to \"{1}\".", old, name );

                domain.Name = name;

                // Reading the name back detects a setter that refused or altered the value without
                // throwing, such as a duplicate name.
                return domain.Name == name;
            }
            catch ( Exception e )
            {
                traceSource.TraceError( $"SetDomainName: Encountered exception: {e}" );
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }

            return false;
        }

        /// <summary>
        /// A class that provides lookup functionality for service object instances.
        /// </summary>
        [Export( typeof( IDescribesService ) )]
        class Descriptor : ServiceDescriptor<DomainsManagementService, IDomainsManagementService>
        {
        }
    }
}
