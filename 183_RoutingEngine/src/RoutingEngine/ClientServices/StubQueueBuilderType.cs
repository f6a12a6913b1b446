/*
 * Subscribes to domain and route events from the session context's routing context for one
 * QuerySession. Route events go straight to the session. Domain events become update objects that
 * a Batcher collects and later hands to ProcessBatchedUpdates as an array. A small batch is passed
 * to each of the six handlers in list order, and a batch of FullRebuildThreshold or more updates
 * instead makes the session rebuild through DisableDiskAndClearCommand. The constructor
 * subscribes, and Dispose unsubscribes and then releases the batcher and the handlers.
 */
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Groups;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.ClientServices;
using PRIRORA.RoutingEngine.ClientServices.Querying.Sessions;
using PRIRORA.Routing.Remote;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Composition;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace RoutingEngine.ClientServices {
    /// <summary>
    ///   Updates all QuerySession object's caches based on net map topology related events. This class is
    ///   primarily responsible for handling domain related events and implicitly for invalidating a domain's
    ///   query cache when, say, it is assigned a new name identifier which would invalidate any cache's storing
    ///   this name value.
    /// </summary>
    internal sealed class StubQueueBuilderType : EphemeralObject {
        #region Private Fields (5)

        /// <summary>
        /// Once this many updates are waiting, single updates are no longer stored, and the batch
        /// is handled as one full rebuild rather than per handler.
        /// </summary>
        private const Int32 FullRebuildThreshold = 20;
        /// <summary>
        /// Built once in the constructor and read or cleared only while locked on the list itself.
        /// </summary>
        private readonly List<DriveSetBuilderType> sessionDataHandlers;

        // used to update/maintain a session properly.
        private Batcher<Object> updateBatcher;

        // Flag added to determine a bulk synchronization.
        private Boolean fullRebuildPending;
        private QuerySession session;

        #endregion Private Fields

        #region Public Constructors (1)

        /// <summary>
        ///   Creates a new QuerySessionMaintainer instance associated with the specified session object.
        /// </summary>
        /// <param name="session">The strongly-typed session object that this maintainer will be associated with.</param>
        public StubQueueBuilderType( QuerySession session ) {
            Session = session;
            // The session's trace source is shared by every handler and by the batcher, so all of
            // their output goes to one trace.
            TraceSource trace = session.DisconnectStreamAndClearCommand;
            this.sessionDataHandlers = new List<DriveSetBuilderType>();
            this.sessionDataHandlers.Add( new WindowDesignerBuilderType( trace ) );
            this.sessionDataHandlers.Add( new ActivityDictionaryBuilderType( trace ) );
            this.sessionDataHandlers.Add( new BookmarkTokenBuilderType( trace ) );
            this.sessionDataHandlers.Add( new DriveBuilderType( trace ) );
            this.sessionDataHandlers.Add( new DirectoryAttributeBuilderType( trace ) );
            this.sessionDataHandlers.Add( new FunctionInfoBuilderType( trace ) );
            this.updateBatcher = new Batcher<Object>( "QuerySessionMaintainer", session.DisconnectStreamAndClearCommand, ProcessBatchedUpdates, 1000 );
            // Subscribing comes last, so an event raised at once already finds the handlers and
            // the batcher in place.
            this.SubscribeEvents( session.Context );
        }

        #endregion Public Constructors

        #region Public Properties (1)

        /// <summary>
        ///   Retrieves the QuerySession object associated with this object.
        /// </summary>
        public QuerySession Session {
            get {
                return this.session;
            }
            private set {
                this.session = value;
            }
        }

        #endregion Public Properties

        #region Private Methods (12)

        /// <summary>
        ///   Monitors session updates once a domain has been registered with SolraLor.
        /// </summary>
        /// <param name="context"></param>
        private void SubscribeEvents( ISessionContext context ) {
            IRoutingContext routingContext = context.RoutingContext;
            // With no routing context nothing is subscribed, and UnsubscribeEvents checks the same
            // way, so the two stay in step.
            if ( routingContext == null ) { return; }
            DomainsManager domains = routingContext.NetManager.Domains;
            // add
            domains.DomainRegistered += this.OnDomainRegistered;
            domains.DomainUnregistered += this.OnDomainUnregistered;
            domains.DomainNetworkStatusChanged += this.OnDomainNetworkStatusChanged;
            domains.DomainNameChanged += this.OnDomainNameChanged;
            domains.DomainLayersChanged += this.OnDomainLayersChanged;
            domains.DomainGroupChanged += this.OnDomainGroupChanged;
            // routes
            RoutingServer server = routingContext.RoutingServer;
            server.RouteMade += this.OnRouteMade;
            server.RouteUnmade += this.OnRouteUnmade;
        }

        /// <summary>
        ///   Stops monitoring session updates.
        /// </summary>
        /// <param name="context"></param>
        private void UnsubscribeEvents( ISessionContext context ) {
            IRoutingContext routingContext = context.RoutingContext;
            if ( routingContext == null ) { return; }
            DomainsManager domains = routingContext.NetManager.Domains;
            // remove
            domains.DomainRegistered -= this.OnDomainRegistered;
            domains.DomainUnregistered -= this.OnDomainUnregistered;
            domains.DomainNetworkStatusChanged -= this.OnDomainNetworkStatusChanged;
            domains.DomainNameChanged -= this.OnDomainNameChanged;
            domains.DomainLayersChanged -= this.OnDomainLayersChanged;
            domains.DomainGroupChanged -= this.OnDomainGroupChanged;
            // remove
            RoutingServer server = routingContext.RoutingServer;
            server.RouteMade -= this.OnRouteMade;
            server.RouteUnmade -= this.OnRouteUnmade;
        }

        /// <summary>
        /// The update comes from a factory so that no update object is built while a full rebuild
        /// is pending. Once the batcher is null after Dispose, events are ignored. Example: the
        /// 20th added update makes AddData return 20, which sets fullRebuildPending, and every
        /// later event only calls DeferProcessing until ProcessBatchedUpdates clears the flag.
        /// </summary>
        private void EnqueueUpdate( Func<Object> createUpdate ) {
            var batcher = this.updateBatcher;
            if ( batcher != null ) {
                if ( this.fullRebuildPending ) {
                    batcher.DeferProcessing();
                } else {
                    var count = batcher.AddData( createUpdate() );
                    if ( count >= FullRebuildThreshold ) {
                        this.fullRebuildPending = true;
                    }
                }
            }
        }

        private void OnDomainRegistered( Object sender, RegistrationEventArgs<Address> e ) {
            // A registered domain is wrapped in a StoreCollectionBuilderType that carries its
            // address, and the factory reads e.Item only when it is called.
            this.EnqueueUpdate( () => new ActivityDictionaryBuilderType.StoreCollectionBuilderType {
                Address = e.Item
            } );
        }

        private void OnDomainUnregistered( Object sender, RegistrationEventArgs<Address> e ) {
            // An unregistered domain is wrapped in a VectorProviderBuilderType in the same way.
            this.EnqueueUpdate( () => new WindowDesignerBuilderType.VectorProviderBuilderType {
                Address = e.Item
            } );
        }

        private void OnDomainNetworkStatusChanged( Object sender, NetworkStatusEventArgs<Address> e ) {
            // The other domain events go into the batch as their own event args, so one update
            // array can hold several object types.
            this.EnqueueUpdate( () => e );
        }

        private void OnDomainNameChanged( Object sender, NameChangedEventArgs<Address> e ) {
            this.EnqueueUpdate( () => e );
        }

        private void OnDomainLayersChanged( Object sender, LayersEventArgs<Address> e ) {
            this.EnqueueUpdate( () => e );
        }

        private void OnDomainGroupChanged( Object sender, DomainGroupingEventArgs e ) {
            this.EnqueueUpdate( () => e );
        }

        private void OnRouteMade( Object sender, RouteEventArgs e ) {
            // Route events skip the batcher. The local copy of Session guards against Dispose
            // setting it to null between the check and the call.
            QuerySession currentSession = this.Session;
            if ( currentSession != null ) {
                currentSession.CloseAddinAndClearCommand( e.Route );
            }
        }

        private void OnRouteUnmade( Object sender, RouteEventArgs e ) {
            QuerySession currentSession = this.Session;
            if ( currentSession != null ) {
                currentSession.BuildPartitionAndClearCommand( e.Route );
            }
        }

        private void ProcessBatchedUpdates( Object[] updates ) {
            // The flag is reset before the batch is handled, so events that arrive during
            // processing are queued for the next batch instead of being dropped.
            this.fullRebuildPending = false;
            var currentSession = this.Session;
            // After Dispose has cleared the session, any batch still arriving is dropped.
            if ( currentSession == null ) { return; }
            var trace = currentSession.DisconnectStreamAndClearCommand;
            trace.TraceEvent( TraceEventType.Verbose, 0, "ProcessBatchedUpdates(count: {0})", updates.Length );
            // Here the check uses the size of the array handed over, not the flag, so a batch
            // reaching the threshold takes the rebuild path and no handler sees its updates.
            if ( updates.Length >= FullRebuildThreshold ) {
                // NOTE: this is more efficient than writing the existing code to handle all possibilities & honestly
                //   we'd only have the same code as below anyway.
                trace.TraceEvent( TraceEventType.Verbose, 0, "ProcessBatchedUpdates(count: {0}) completely rebuilding session data upon processing {1} updates", updates.Length, FullRebuildThreshold );
                currentSession.DisableDiskAndClearCommand();
            } else {
                trace.TraceEvent( TraceEventType.Verbose, 0, "ProcessBatchedUpdates(count: {0}) individually processing a small batch of updates", updates.Length );
                DriveSetBuilderType[] handlers;
                // The handlers are copied under the same lock that Dispose holds while it disposes
                // and clears them, so the loop below runs on a stable array.
                lock ( this.sessionDataHandlers ) {
                    handlers = this.sessionDataHandlers.ToArray();
                }
                foreach ( var handler in handlers ) {
                    handler.UnregisterQueueAndClearCommand( updates, currentSession );
                }
            }
        }

        #endregion Private Methods

        #region Protected Methods (1)

        /// <summary>
        /// The order matters. Unsubscribing first stops new events. Clearing Session makes route
        /// handlers and batch processing return early. Disposing and nulling the batcher makes
        /// EnqueueUpdate ignore events. The handlers are disposed last, under the lock. The finally
        /// block makes base.Dispose run even if a step throws.
        /// </summary>
        protected override void Dispose( Boolean disposing ) {
            try {
                if ( disposing ) {
                    // The context must be read before Session is set to null, because
                    // unsubscribing needs it.
                    var context = (this.Session != null) ? this.Session.Context : null;
                    if ( context != null ) {
                        this.UnsubscribeEvents( context );
                    }
                    this.Session = null;
                    var batcher = this.updateBatcher;
                    if ( batcher != null ) {
                        batcher.Dispose();
                        this.updateBatcher = null;
                    }
                    lock ( this.sessionDataHandlers ) {
                        foreach ( var handler in this.sessionDataHandlers ) {
                            handler.Dispose();
                        }
                        this.sessionDataHandlers.Clear();
                    }
                }
            } finally {
                base.Dispose( disposing );
            }
        }

        #endregion Protected Methods
    }
}
