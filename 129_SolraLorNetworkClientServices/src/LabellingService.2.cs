/*
 * Exposes a per-session remote service that registers, updates and de-registers associations
 * between an Address and a ushort label id, passing each request to LabellingManager.Instance
 * under LabellingSystemId.EXODescent. Every operation except the version query has the same shape:
 * it names the thread for debugging, traces the request at verbose level, calls the manager, and
 * clears the debug name in finally. Any exception is caught and traced as an error, so the client
 * gets false instead of a fault. The nested Descriptor is exported through MEF as an
 * IDescribesService so the remoting framework can find this service type and its contract.
 */
using System;
using System.ServiceModel;

using System.ComponentModel.Composition;

using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Labelling;
using PRIRORA.SolraLor.Remote.Labelling;

using PRIRORA.RemotingFramework;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.SolraLor.NetworkClientServices
{
    /// <summary>
    /// An injectable service object used to associate logical devices with contained hardware labels.
    /// </summary>
    [ServiceBehavior( InstanceContextMode = InstanceContextMode.PerSession ) ]
    internal sealed class LabellingService : KeepAliveService, ILabellingService
    {
        /// <summary>
        /// Defines the version number for this service.
        /// </summary>
        public const int ServiceVersion = 1;

        /// <summary>
        /// Provides the source for tracing purposes.
        /// </summary>
        static readonly SeverityTraceSource traceSource = new SeverityTraceSource( "LabellingService" );

        /// <summary>
        /// Returns the fixed ServiceVersion constant, so a client can check compatibility before it
        /// calls the other operations.
        /// </summary>
        int ILabellingService.LabellingServiceVersion()
        {
            return ServiceVersion;
        }

        bool ILabellingService.RegisterLabelAssociation( Address address, ushort labelId )
        {
            try
            {
                ThreadManager.AddAndSetDebugName( "LabellingService.RegisterLabelAssociation" );

                traceSource.TraceVerbose( $"Received instruction to register associated address: {address} with label id {labelId}." );

                // A new LabelAssociation is built on each call from the caller's address and label
                // id, and the manager's Try result is returned unchanged.
                return LabellingManager.Instance.TryRegisterLabelAssociation( LabellingSystemId.EXODescent, new LabelAssociation( address, labelId ) );
            }
            catch ( Exception e )
            {
                traceSource.TraceError( $"RegisterLabelAssociation: Encountered exception: {e}" );
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }

            // Reached only after an exception was caught, so false covers both a refused request
            // and a failure.
            return false;
        }

        bool ILabellingService.UpdateLabelAssociation( Address address, ushort labelId )
        {
            try
            {
                ThreadManager.AddAndSetDebugName( "LabellingService.UpdateLabelAssociation" );

                traceSource.TraceVerbose( $"Received instruction to update associated address: {address} with new label id {labelId}." );

                // Has the same shape as registration but calls TryUpdateLabelAssociation, and the
                // manager's result is passed straight back.
                return LabellingManager.Instance.TryUpdateLabelAssociation( LabellingSystemId.EXODescent, new LabelAssociation( address, labelId ) );
            }
            catch ( Exception e )
            {
                traceSource.TraceError( $"UpdateLabelAssociation: Encountered exception: {e}" );
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }

            return false;
        }

        bool ILabellingService.DeregisterLabelAssociation( Address address )
        {
            try
            {
                ThreadManager.AddAndSetDebugName( "LabellingService.DeregisterLabelAssociation" );

                traceSource.TraceVerbose( $"Received instruction to de-register associated address: {address}." );

                // De-registration is keyed by address alone, so no label id is needed.
                return LabellingManager.Instance.TryDeregisterLabelAssociation( LabellingSystemId.EXODescent, address );
            }
            catch ( Exception e )
            {
                traceSource.TraceError( $"DeregisterLabelAssociation: Encountered exception: {e}" );
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }

            return false;
        }

        /// <summary>
        /// Provides lookup functionality for service instance data.
        /// </summary>
        [Export( typeof( IDescribesService ) )]
        class Descriptor : ServiceDescriptor<LabellingService, ILabellingService>
        {
        }
    }
}
