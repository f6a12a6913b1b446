/*
 * Drives an auto-route trigger switch through two remote services, a query service and a routing
 * service, and posts service calls and legend updates to a PcActionQueue. DisposeTemplate opens a
 * query session and then a routing session for the given subjects. The query service answers
 * through QueryServiceCallback, which stores the subject and its routes and queues a legend
 * update, while TriggerInput sends the stored routes to MakeAutoRoute. Nothing is sent until the
 * queued connection step has set connected, and the callbacks write the shared subject and route
 * fields directly rather than through the queue.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.RemotingFramework;
using PRIRORA.Routing.NetworkClient;
using PRIRORA.Routing.Remote;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.Routing.Remote.Routing;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Routing.NetworkClient
{
    internal sealed class ControlLoaderSymbolSite : TriggerSwitchAssignerFunction
    {
        /// <summary>
        /// Legend pair shown while routes are valid; when IncludeRoutingSubjectNameInLegend is
        /// true, the long one gets the compacted subject name appended after a space.
        /// </summary>
        private const string ShortLegend = "AuRt";
        private const string LongLegend = "Auto-route";

        private static readonly SeverityTraceSource Trace = new SeverityTraceSource("AutoRoutingTriggerSwitchAssignerFunction");
        /// <summary>
        /// Legend pair shown by SetInvalid whenever the function is marked invalid.
        /// </summary>
        private static readonly string[] InvalidLegends = new[] { "None", "No auto-route" };

        private PRIRORA.UtilsLib.IAccessesService<PRIRORA.Routing.Remote.Querying.IAutoRouteQueryService> queryService;
        private IAccessesService<IAutoRoutingService> routingService;
        private readonly PcActionQueue actionQueue;

        /// <summary>
        /// Set only after both connections are configured and never cleared here; while false,
        /// TriggerInput and DisposeTemplate return without queuing anything.
        /// </summary>
        private bool connected;

        private Subject autoRoutingSubject;
        private AutoRoute[] autoRoutes;
        private bool includeRoutingSubjectNameInLegend;

        public ControlLoaderSymbolSite(string name)
            : base(name,
                   AssignerRegularity.Regular,
                   default(int),
                   default(int),
                   LedStatus.Green,
                   LedStatus.Off)
        {
            IncludeRoutingSubjectNameInLegend = true;

            actionQueue = new PcActionQueue($"AutoRouting({Id})", Trace);

            // Connection is the first queued task, so connected stays false until it has run;
            // triggers or subject sets that arrive before then are dropped, not deferred.
            actionQueue.EnqueueTask(ConnectToServices);
        }

        private static bool HasSubjects(SubjectCollection subjects)
        {
            return subjects != null && subjects.Count > 0;
        }

        /// <summary>
        /// If either connection throws, connected stays false and the error is only logged, with no
        /// retry in this class.
        /// </summary>
        private void ConnectToServices()
        {
            try
            {
                // Each callback holds this instance, so messages and results from the server come
                // back to this owner.
                queryService = ServiceConnector.ConfigureConnectionToRemoteService<IAutoRouteQueryService, IAutoRouteQueryServiceCallback, QueryServiceCallback>(new QueryServiceCallback(this));
                routingService = ServiceConnector.ConfigureConnectionToRemoteService<IAutoRoutingService, IRoutingServiceCallback, RoutingServiceCallback>(new RoutingServiceCallback(this));

                connected = true;
            }
            catch (Exception exception)
            {
                Trace.TraceEvent(TraceEventType.Error, default, "ConnectToServices: {0}", exception);
            }
        }

        private Subject AutoRoutingSubject
        {
            set { autoRoutingSubject = value; }
            get { return autoRoutingSubject; }
        }

        private AutoRoute[] AutoRoutes
        {
            set { autoRoutes = value; }
            get { return autoRoutes; }
        }

        public bool IncludeRoutingSubjectNameInLegend
        {
            set { includeRoutingSubjectNameInLegend = value; }
            get { return includeRoutingSubjectNameInLegend; }
        }

        protected override void TriggerInput()
        {
            if (connected is false)
            {
                return;
            }

            // Local copy: the queued task sends the array current at trigger time even if the
            // field is replaced or cleared before the task runs.
            var routes = AutoRoutes;

            if (routes != null)
            {
                // ToArray copies the array again when the task runs, so the service gets its own
                // array.
                actionQueue.EnqueueTask(() => routingService.AccessService(service => service.MakeAutoRoute(routes.ToArray(), int.MinValue)));
            }
        }

        /// <summary>
        /// Starts sessions inside a queued task: null or empty subjects mark the function invalid,
        /// the query session is started first, and the routing session only when the query call
        /// returns true.
        /// </summary>
        public void DisposeTemplate(SubjectCollection subjects)
        {
            if (connected is false)
            {
                return;
            }

            actionQueue.EnqueueTask(
                () =>
                {
                    if (HasSubjects(subjects) is false)
                    {
                        SetInvalid();
                        return;
                    }

                    try
                    {
                        if (queryService.AccessService(querier =>
                            {
                                // A refused query session marks the function invalid, and the
                                // false result skips the routing session.
                                if (querier.StartSession(subjects) is false)
                                {
                                    SetInvalid();
                                    return false;
                                }

                                return true;
                            }) is false)
                        {
                            return;
                        }

                        routingService.AccessService(controller =>
                        {
                            // A refused routing session marks the function invalid as well.
                            if (controller.StartSession(subjects, int.MinValue) is false)
                            {
                                SetInvalid();
                            }
                        });
                    }
                    catch (Exception e)
                    {
                        // Only the exception message is logged here, while the callbacks and
                        // ConnectToServices log the whole exception.
                        Trace.TraceEvent(TraceEventType.Error, default, "ProcessInputSubjects: {0}", e.Message);
                    }
                });
        }

        /// <summary>
        /// Reads the subject and routes once; with no subject nothing is queued, otherwise the name
        /// lookup and legend change happen later in the queue.
        /// </summary>
        private void UpdateLegends()
        {
            var subject = AutoRoutingSubject;
            var routes = AutoRoutes;

            if (subject is null)
            {
                return;
            }

            actionQueue.EnqueueTask(() => queryService.AccessService(service =>
            {
                var subjectName = service.GetSubjectName(subject);

                // An unknown subject name logs an error and leaves validity and legends as they
                // were.
                if (subjectName is null)
                {
                    Trace.TraceEvent(TraceEventType.Error, default, "Session has started, but auto-routing function could not be enabled.");
                    return false;
                }

                var compactedLegend = new AutoRoutingLegendCompactor(subjectName);

                string legend;

                if (IncludeRoutingSubjectNameInLegend)
                {
                    legend = $"{LongLegend} {compactedLegend}";
                }
                else
                {
                    legend = LongLegend;
                }

                // Routes replaced or cleared since this task was queued leave the newer state alone.
                if (routes is null || ReferenceEquals(routes, AutoRoutes) is false)
                {
                    return false;
                }

                // Validity is set before the legends are replaced, and both happen only when the
                // routes are still current.
                SetValidity(true);
                ReplaceLegends(new[] { ShortLegend, legend }, true);

                return true;
            }));
        }

        private void SetInvalid()
        {
            SetValidity(false);
            ReplaceLegends(InvalidLegends, true);
        }

        /// <summary>
        /// A null subject marks the function invalid and ignores routes, leaving AutoRoutes as it
        /// was, so a later trigger still sends those routes.
        /// </summary>
        private void SetAutoRoutingSubject(Subject subject, IEnumerable<AutoRoute> routes)
        {
            AutoRoutingSubject = subject;

            if (AutoRoutingSubject is null)
            {
                SetInvalid();
            }
            else
            {
                SetAutoRoutes(routes);
            }
        }

        private void SetAutoRoutes(IEnumerable<AutoRoute> routes)
        {
            // routes must not be null, since ToArray throws; both callers catch and log that. Each
            // call stores a new array, so a legend task queued for an earlier array sees a
            // different reference and returns without change: after two quick refreshes, only the
            // second queued task updates the legends.
            AutoRoutes = routes.ToArray();

            if (AutoRoutes is null || AutoRoutes.Length is 0)
            {
                // An empty route list marks the function invalid instead of updating legends.
                SetInvalid();
            }
            else
            {
                UpdateLegends();
            }
        }

        private void ClearAutoRoutes()
        {
            // With the field null, TriggerInput sends nothing and any pending legend task returns
            // without change.
            AutoRoutes = null;
            SetInvalid();
        }

        /// <summary>
        /// Each handler tags the thread with a debug name, catches and logs any exception so none
        /// reaches the caller, and clears the name in finally.
        /// </summary>
        private sealed class QueryServiceCallback : ServiceCallback<IAutoRouteQueryService>, IAutoRouteQueryServiceCallback
        {
            private readonly ControlLoaderSymbolSite owner;

            public QueryServiceCallback(ControlLoaderSymbolSite owner)
            {
                this.owner = owner;
            }

            void IAutoRouteQueryServiceCallback.ProcessMessage(MsgEventArgs message)
            {
                try
                {
                    ThreadManager.AddAndSetDebugName("AutoRouteQueryServiceCallback.ProcessMessage");
                    owner.SendMessage(message);
                }
                catch (Exception exception)
                {
                    Trace.TraceEvent(TraceEventType.Error, default, $@"{nameof(IAutoRouteQueryServiceCallback.ProcessMessage)}: Encountered exception: {exception}");
                }
                finally
                {
                    ThreadManager.ClearDebugName();
                }
            }

            void IAutoRouteQueryServiceCallback.HandleQueryResults(SubjectCollection subjects, SubjectAndAutoRoutes[] results)
            {
                try
                {
                    ThreadManager.AddAndSetDebugName("AutoRouteQueryServiceCallback.HandleQueryResults");
                    // Only the first subject and the first result are used; for subjects {A, B}
                    // and results [r0, r1], A is stored with r0.AutoRoutes. Empty or null inputs
                    // throw and are logged by the catch below.
                    var subject = subjects.ToArray()[0];
                    owner.SetAutoRoutingSubject(subject, results[0].AutoRoutes);
                }
                catch (Exception exception)
                {
                    Trace.TraceEvent(TraceEventType.Error, default, $@"{nameof(IAutoRouteQueryServiceCallback.HandleQueryResults)}: Encountered exception: {exception}");
                }
                finally
                {
                    ThreadManager.ClearDebugName();
                }
            }

            void IAutoRouteQueryServiceCallback.HandleRefreshedResults(SubjectAndAutoRoutes[] results)
            {
                try
                {
                    ThreadManager.AddAndSetDebugName("AutoRouteQueryServiceCallback.HandleRefreshedResults");
                    // Only the first refreshed result is used, and an empty array changes nothing;
                    // the subject is not replaced.
                    var result = results.FirstOrDefault();

                    if (result is null is false)
                    {
                        owner.SetAutoRoutes(result.AutoRoutes);
                    }
                }
                catch (Exception exception)
                {
                    Trace.TraceEvent(TraceEventType.Error, default, $@"{nameof(IAutoRouteQueryServiceCallback.HandleRefreshedResults)}: Encountered exception: {exception}");
                }
                finally
                {
                    ThreadManager.ClearDebugName();
                }
            }

            void IAutoRouteQueryServiceCallback.HandleRemovedResults(SubjectAndAutoRoutes[] results)
            {
                try
                {
                    ThreadManager.AddAndSetDebugName("AutoRouteQueryServiceCallback.HandleRemovedResults");
                    // Any removal clears all routes, whatever the results array holds.
                    owner.ClearAutoRoutes();
                }
                catch (Exception exception)
                {
                    Trace.TraceEvent(TraceEventType.Error, default, $@"{nameof(IAutoRouteQueryServiceCallback.HandleRemovedResults)}: Encountered exception: {exception}");
                }
                finally
                {
                    ThreadManager.ClearDebugName();
                }
            }
        }

        /// <summary>
        /// Only forwards server messages to the owner, with the same debug-name and logging pattern
        /// as the query callback.
        /// </summary>
        private sealed class RoutingServiceCallback : ServiceCallback<IAutoRoutingService>, IRoutingServiceCallback
        {
            private readonly ControlLoaderSymbolSite owner;

            public RoutingServiceCallback(ControlLoaderSymbolSite owner)
            {
                this.owner = owner;
            }

            void IRoutingServiceCallback.ProcessMessage(MsgEventArgs message)
            {
                try
                {
                    ThreadManager.AddAndSetDebugName("AutoRoutingServiceCallback.ProcessMessage");
                    owner.SendMessage(message);
                }
                catch (Exception exception)
                {
                    Trace.TraceEvent(TraceEventType.Error, default, $@"{nameof(IRoutingServiceCallback.ProcessMessage)}: Encountered exception: {exception}");
                }
                finally
                {
                    ThreadManager.ClearDebugName();
                }
            }
        }
    }
}
