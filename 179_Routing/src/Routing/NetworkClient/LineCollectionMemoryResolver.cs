/*
 * Runs an auto-route switch function that connects to a remote query service and a remote routing
 * service, and routes the addresses found for a subject when its input is triggered. The
 * connection and every remote call shown here go through one task queue.
 * FindMenuItemAndJoinDirectory opens sessions on both services. The query service then calls back
 * with results, which fill the subject and address fields and turn validity and legends on or off.
 * TriggerInput sends the latest stored addresses to the routing service, and nothing is sent until
 * connecting has succeeded.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.RemotingFramework;
using PRIRORA.Routing.NetworkClient;
using PRIRORA.Routing.Remote;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.Routing.Remote.Routing;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace Routing.NetworkClient {
    internal sealed class LineCollectionMemoryResolver : TriggerSwitchAssignerFunction {
        /// <summary>
        /// Carries the connection attempt, session starts, subject-name lookups, route requests and
        /// the disable step from ClearAutoRoutableAddresses.
        /// </summary>
        private readonly PcQueue taskQueue;
        private IAccessesService<IAutoRouteQueryService> queryService;
        private IAccessesService<IAutoRoutingService> routingService;
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("ViewModel.Routing.AutoRoutingTriggerSwitchAssignerFunction");
        /// <summary>
        /// Set only after both service connections are configured. While false, TriggerInput and
        /// FindMenuItemAndJoinDirectory return without queuing anything.
        /// </summary>
        private bool isConnected;
        private Subject autoRoutingSubject;
        private Address[] autoRoutableAddresses;
        private bool includeRoutingSubjectNameInLegend;
        private const string AutoRouteLegend = "Auto-route";
        /// <summary>
        /// Legends are replaced as a pair, short text first and full text second, matching the
        /// order used in EnableAutoRouting.
        /// </summary>
        private static readonly string[] NoAutoRouteLegends = { "None", "No auto-route" };
        private const string AutoRouteShortLegend = "AuRt";
        /// <summary>
        /// Creates a new instance of <see cref="LineCollectionMemoryResolver"/>.
        /// </summary>
        public LineCollectionMemoryResolver(string name) : base(name,
                                                                AssignerRegularity.FreeStanding,
                                                                0,
                                                                0,
                                                                onStateLedColor: LedStatus.Orange,
                                                                onExternalOutputLedColor: LedStatus.Green) {
            // Makes EnableAutoRouting append the compacted subject name unless a caller turns this
            // off.
            IncludeRoutingSubjectNameInLegend = true;
            this.taskQueue = new PcQueue("AutoRouting(" + this.Id + ")", traceSource);
            // Connecting is handed to the queue rather than called here, so a connection failure
            // is only traced and leaves isConnected false.
            this.taskQueue.EnqueueTask(ConnectToServices);
        }
        /// <summary>
        /// True only for a non-null collection holding at least one subject.
        /// </summary>
        private static bool CheckSubjects(SubjectCollection subjects) {
            return subjects != null && subjects.Subjects.Length != 0;
        }

        #region Start/Stop Commands

        private void ConnectToServices() {
            try {
                // Each callback gets this instance so that service notifications reach the owner's
                // state and messages.
                this.queryService = ServiceConnector.ConfigureConnectionToRemoteService<IAutoRouteQueryService, IQueryServiceCallback, QueryServiceCallback>(new QueryServiceCallback(this));
                this.routingService = ServiceConnector.ConfigureConnectionToRemoteService<IAutoRoutingService, IRoutingServiceCallback, RoutingServiceCallback>(new RoutingServiceCallback(this));
                this.isConnected = true;
            } catch (Exception ex) {
                // The whole exception is traced and the instance stays unconnected; nothing
                // retries the connection.
                traceSource.TraceEvent(TraceEventType.Error, 0, "ConnectToServices: {0}", ex);
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the auto-routing subject most recently reported by the query service.
        /// </summary>
        private Subject AutoRoutingSubject {
            get {
                return this.autoRoutingSubject;
            }
            set {
                this.autoRoutingSubject = value;
            }
        }

        /// <summary>
        /// Written by SetAutoRoutableAddresses and set to null by ClearAutoRoutableAddresses. Null
        /// makes TriggerInput skip the route request.
        /// </summary>
        private Address[] AutoRoutableAddresses {
            get {
                return this.autoRoutableAddresses;
            }
            set {
                this.autoRoutableAddresses = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to include the name of the subject from which the auto-routing is to take place.
        /// </summary>
        /// <remarks>
        /// If set to <see langword="true"/>, all legends will include the name of the subject from which the auto-routing is to take place.
        /// </remarks>
        public bool IncludeRoutingSubjectNameInLegend {
            // Read when the queued enable task runs, so a change shows only the next time
            // auto-routing is enabled.
            get {
                return this.includeRoutingSubjectNameInLegend;
            }
            set {
                this.includeRoutingSubjectNameInLegend = value;
            }
        }

        #endregion

        #region Call Service Methods

        /// <summary>
        /// Routes the last specified <see cref="Address"/> collection.
        /// </summary>
        protected override void TriggerInput() {
            if (!this.isConnected) {
                return;
            }

            // Takes a snapshot of the field before queuing, so a later replacement or clearing
            // does not change what the queued task sends. Only null skips the request; an empty
            // array stored after an empty result is still sent.
            Address[] addressesCopy = this.AutoRoutableAddresses;
            if (addressesCopy != null) {
                // ToArray hands the service a new array rather than the stored one.
                this.taskQueue.EnqueueTask(() => this.routingService.AccessService(service => service.MakeAutoRoute(addressesCopy.ToArray())));
            }
        }

        /// <summary>
        /// Reroutes <see cref="Address"/>es from the <see cref="Subject"/>s specified.
        /// </summary>
        /// <param name="previousKeywords">The <see cref="Subject"/>s from which to retrieve <see cref="Address"/>es and perform the reroute.</param>
        public void FindMenuItemAndJoinDirectory(SubjectCollection previousKeywords) {
            if (!this.isConnected) {
                return;
            }

            this.taskQueue.EnqueueTask(() => {
                // Check that there are some query subjects.
                if (!CheckSubjects(previousKeywords)) {
                    this.DisableAutoRouting();
                    return;
                }

                // Enable functionality for query subjects.
                try {
                    // This AccessService overload returns the lambda's result. A false
                    // query-session start disables the function and stops here, so the routing
                    // session is not started.
                    if (!this.queryService.AccessService(queryService => {
                        if (!queryService.StartSession(previousKeywords)) {
                            this.DisableAutoRouting();
                            return false;
                        }
                        return true;
                    })) {
                        return;
                    }
                    this.routingService.AccessService(routingService => {
                        // If the routing session fails, the function is disabled even though the
                        // query session has already started.
                        if (!routingService.StartSession(previousKeywords)) {
                            this.DisableAutoRouting();
                        }
                    });
                } catch (Exception e) {
                    // Only the message is traced here, and the legends and validity keep whatever
                    // state they had before the exception.
                    traceSource.TraceEvent(TraceEventType.Error, 0, "ProcessInputSubjects: {0}", e.Message);
                }
            });
        }

        private void EnableAutoRouting() {
            // The subject is captured now, so the queued lookup uses the subject set by the latest
            // callback before this call.
            Subject subjectCopy = this.AutoRoutingSubject;
            if (subjectCopy == null) {
                return;
            }

            this.taskQueue.EnqueueTask(() => this.queryService.AccessService(queryService => {
                string autoRoutingSubjectName = queryService.GetSubjectName(subjectCopy);
                // A null name means the function stays in its current validity and legend state;
                // only an error is traced.
                if (autoRoutingSubjectName == null) {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "Session has started, but auto-routing function could not be enabled.");
                    return false;
                }

                var autoRoutingLegend = new AutoRoutingLegendCompactor(autoRoutingSubjectName);
                // With the name included, the full legend is AutoRouteLegend, a space, then the
                // compactor's string form. Otherwise it is AutoRouteLegend alone.
                string routeText = this.IncludeRoutingSubjectNameInLegend ? string.Format("{0} {1}", AutoRouteLegend, autoRoutingLegend) : AutoRouteLegend;

                // Validity is set before the legends are replaced, matching the order in
                // DisableAutoRouting.
                this.SetValidity(true);
                this.ReplaceLegends(new[] { AutoRouteShortLegend, routeText });
                return true;
            }));
        }

        private void DisableAutoRouting() {
            this.SetValidity(false);
            this.ReplaceLegends(NoAutoRouteLegends);
        }

        private void SetAutoRoutingTarget(Subject subject, IEnumerable<Address> addresses) {
            this.AutoRoutingSubject = subject;
            // A null subject from the query results disables the function, and the stored
            // addresses stay unchanged.
            if (this.AutoRoutingSubject == null) {
                this.DisableAutoRouting();
                return;
            }

            this.SetAutoRoutableAddresses(addresses);
        }

        private void SetAutoRoutableAddresses(IEnumerable<Address> addresses) {
            // ToArray never yields null, so an empty result is the case that leads to disabling.
            this.AutoRoutableAddresses = addresses.ToArray();
            if (this.AutoRoutableAddresses == null || this.AutoRoutableAddresses.Length == 0) {
                this.DisableAutoRouting();
                return;
            }
            // Only a non-empty address set reaches the queued name lookup that turns the function
            // on.
            this.EnableAutoRouting();
        }

        private void ClearAutoRoutableAddresses() {
            // The field is cleared at once, so TriggerInput stops sending, while the legend and
            // validity change waits its turn on the queue.
            this.AutoRoutableAddresses = null;
            this.taskQueue.EnqueueTask(this.DisableAutoRouting);
        }
        #endregion

        #region Service Callbacks

        /// <summary>
        /// Provides a callback implementation for the <see cref="IAutoRouteQueryService"/>.
        /// </summary>
        private class QueryServiceCallback : ServiceCallback<IAutoRouteQueryService>, IQueryServiceCallback {
            private readonly LineCollectionMemoryResolver owner;

            /// <summary>
            /// Creates a new instance of <see cref="QueryServiceCallback"/>.
            /// </summary>
            public QueryServiceCallback(LineCollectionMemoryResolver owner) {
                this.owner = owner;
            }

            #region IQueryServiceCallback Members

            void IQueryServiceCallback.ProcessMessage(MsgEventArgs args) {
                // Service messages are passed on unchanged through the owner's SendMessage.
                this.owner.SendMessage(args);
            }

            void IQueryServiceCallback.HandleQueryResults(SubjectCollection subjects, SubjectAndQueryResults[] results) {
                // Each pair calls SetAutoRoutingTarget, so the last pair's subject and addresses
                // are the ones left stored. This needs subjects to hold at least as many entries
                // as results.
                for (int i = 0; i < results.Count(); i++) {
                    this.owner.SetAutoRoutingTarget(subjects.Subjects[i], results[i].QueryResults.GetAddresses());
                }
            }

            void IQueryServiceCallback.HandleRefreshedResults(SubjectAndQueryResults[] results) {
                // Only the first refreshed result is used. An empty array changes nothing.
                SubjectAndQueryResults autoRoutingTarget = results.FirstOrDefault();
                if (autoRoutingTarget != null) {
                    this.owner.SetAutoRoutableAddresses(autoRoutingTarget.QueryResults.GetAddresses());
                }
            }

            void IQueryServiceCallback.HandleRemovedResults(SubjectAndQueryResults[] results) {
                // The removed results are not examined; any removal clears the stored addresses.
                this.owner.ClearAutoRoutableAddresses();
            }

            void IQueryServiceCallback.HandleRefreshedSubjects(SubjectCollection subjects) {
            }

            #endregion
        }
        /// <summary>
        /// Provides a callback implementation for the <see cref="IAutoRoutingService"/>.
        /// </summary>
        private class RoutingServiceCallback
            : ServiceCallback<IAutoRoutingService>,
              IRoutingServiceCallback {
            private readonly LineCollectionMemoryResolver owner;

            /// <summary>
            /// Creates a new instance of <see cref="RoutingServiceCallback"/>.
            /// </summary>
            public RoutingServiceCallback(LineCollectionMemoryResolver owner) {
                this.owner = owner;
            }

            #region IRoutingServiceCallback Members

            void IRoutingServiceCallback.ProcessMessage(MsgEventArgs args) {
                // Same forwarding as the query callback, so messages from both services reach the
                // owner.
                this.owner.SendMessage(args);
            }
            #endregion
        }
        #endregion
    }
}
