/*
 * Exposes a per-session remote service that creates, re-aliases and destroys logical devices by
 * calling the LogicalDevicesRegistry and DomainsManager reached through
 * DatabaseContextActivityQueue.Instance.ReplaceStub. Both accessors read that path again on every
 * use, so each call sees whatever ReplaceStub holds at that moment. Each operation except the
 * version query names the thread for debugging, traces its work, catches any exception, and clears
 * the debug name in finally. Failure is reported as Address.FullyMasked or false. Destroying a
 * logical also drops its label association in the EXODescent labelling system before the device is
 * removed from the registry.
 */
using System;
using System.Diagnostics;
using System.ServiceModel;

using System.ComponentModel.Composition;

using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Logicals;

using PRIRORA.SolraLor.Remote.Logicals;

using PRIRORA.RemotingFramework;
using PRIRORA.NetworkUtils.Platform;

using PRIRORA.Severity;
using PRIRORA.UtilsLib;

using PRIRORA.SolraLor.Labelling;

namespace PRIRORA.SolraLor.NetworkClientServices
{
    /// <summary>
    /// An injectable service object used to add or remove virtualized nodes from the represented collection.
    /// </summary>
    /// <remarks>
    ///  The collection representation treats virtualized entities essentially the same as other entities.  Network representations of virtualized entities are used to connect virtualized devices and clients to underlying physical endpoints.  They are also used to optimize lookups based on certain types of network addresses.
    /// </remarks>
    [ServiceBehavior( InstanceContextMode = InstanceContextMode.PerSession )]
    internal sealed class LogicalsFactoryService : KeepAliveService, ILogicalsFactoryService
    {
        /// <summary>
        /// Defines the version number for this service.
        /// </summary>
        public const int ServiceVersion = 1;

        /// <summary>
        /// Provides the source for tracing information about component service elements.
        /// </summary>
        static readonly SeverityTraceSource traceSource = new SeverityTraceSource( "LogicalsFactoryService", SourceLevels.Information );

        /// <summary>
        /// This is an instance property, but it holds no per-session state and reads the same
        /// shared path as Domains.
        /// </summary>
        LogicalDevicesRegistry LogicalDevices
        {
            get
            {
                return DatabaseContextActivityQueue.Instance.ReplaceStub.LogicalDevicesRegistry;
            }
        }

        static DomainsManager Domains
        {
            get
            {
                return DatabaseContextActivityQueue.Instance.ReplaceStub.Domains;
            }
        }

        int ILogicalsFactoryService.LogicalsFactoryServiceVersion()
        {
            return ServiceVersion;
        }

        Address ILogicalsFactoryService.CreateLogical( LogicalDevice device )
        {
            try
            {
                ThreadManager.AddAndSetDebugName( "LogicalsFactoryService.CreateLogical" );

                traceSource.TraceInformation( "Creating {0}.", device );

                Slot slot = LogicalDevices.RegisterLogicalDevice( device );

                // A null Slot is treated as a failed registration.
                if ( slot == null )
                {
                    traceSource.TraceError( "Failed to register {0}.", device );

                    // Address.FullyMasked is the failure value for this operation, used both here
                    // and after an exception, so callers must compare the result against it
                    // because no fault is raised.
                    return Address.FullyMasked;
                }

                // The domain name is looked up only for the trace, and the address returned is the
                // slot's.
                traceSource.TraceInformation( "Registered {0} for {1}.", Domains.Lookup( slot.Address ), device );

                return slot.Address;
            }
            catch ( Exception e )
            {
                traceSource.TraceError( $"CreateLogical: Encountered exception: {e}" );
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }

            return Address.FullyMasked;
        }

        bool ILogicalsFactoryService.ReplaceLogicalComponentAlias( Address componentAddress, Address aliasAddress )
        {
            try
            {
                ThreadManager.AddAndSetDebugName( "LogicalsFactoryService.ReplaceLogicalComponentAlias" );

                // Only the component lookup decides whether the call goes ahead, and the alias
                // domain is passed on just as GetDomain returns it.
                Domain domain = Domains.GetDomain( aliasAddress );
                // The pattern match both tests the type and binds old. An address that resolves to
                // no domain, or to a domain that is not a Component, returns false.
                if ( !( Domains.GetDomain( componentAddress ) is Component old ) )
                {
                    return false;
                }

                return LogicalDevices.ReconfigureLogicalComponentAlias( old, domain );
            }
            catch ( Exception e )
            {
                traceSource.TraceError( $"ReplaceLogicalComponentAlias: Encountered exception: {e}" );
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }

            return false;
        }

        bool ILogicalsFactoryService.DestroyLogical( Address address )
        {
            try
            {
                ThreadManager.AddAndSetDebugName( "LogicalsFactoryService.DestroyLogical" );

                // The label association is removed first, whatever the later checks find. Either
                // outcome is only traced, so a missing association does not stop the destroy, and
                // a later false return does not restore the association.
                if ( LabellingManager.Instance.TryDeregisterLabelAssociation( LabellingSystemId.EXODescent, address ) )
                {
                    traceSource.TraceInformation( $"Successfully de-registered label association for deleted logical {address}." );
                }
                else
                {
                    traceSource.TraceInformation( $"Unable to de-register a label association for deleted logical {address}." );
                }

                Domain domain = Domains.GetDomain( address );
                if ( domain == null )
                {
                    return false;
                }

                DomainName name = Domains.Lookup( domain.Address );
                // A DomainName.Blank result is also treated as not found, which returns false
                // before the registry is touched.
                if ( name == DomainName.Blank )
                {
                    return false;
                }

                traceSource.TraceInformation( "Deleting {0} as a logical device.", name );

                // Only a registry refusal here, after both lookups have passed, is traced as a
                // warning. The earlier false returns are silent.
                if ( !LogicalDevices.DeregisterLogicalDevice( address ) )
                {
                    traceSource.TraceWarning( "Failed to delete {0} as a logical device.", name );

                    return false;
                }

                return true;
            }
            catch ( Exception e )
            {
                traceSource.TraceError( $"DestroyLogical: Encountered exception: {e}" );
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }

            return false;
        }

        /// <summary>
        /// A class used for lookup purposes.
        /// </summary>
        [Export( typeof( IDescribesService ) )]
        class Descriptor : ServiceDescriptor<LogicalsFactoryService, ILogicalsFactoryService>
        {
        }
    }
}
