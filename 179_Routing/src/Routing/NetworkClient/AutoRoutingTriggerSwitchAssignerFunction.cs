/*
 * Drives a trigger switch that auto-routes the current routing subject through two remote
 * services: one that queries subjects and their auto-routes, and one that starts sessions and
 * makes routes. New subjects from ProcessInputSubjects start a session on the query service, then
 * on the routing service. The query service answers through AutoRouteQueryServiceCallback, which
 * stores the chosen subject and its routes and enables or disables the switch. Triggering the
 * switch sends the stored routes to the routing service. Service calls and legend changes are
 * enqueued on one action queue, and its first task connects to both services.
 */
namespace Routing.NetworkClient
{
    using Diagnostics = System.Diagnostics;
    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.Routing;
    using PRIRORA.NetworkTypes.RoutingAssignerArgs;
    using System;
    using PRIRORA.Severity;
    using System.Threading;
    using PRIRORA.UtilsLib;
    using PRIRORA.Routing.Remote;
    using System.Collections.Generic;
    using PRIRORA.Routing.Remote.Querying;
    using PRIRORA.Routing.Remote.Routing;
    using PRIRORA.RemotingFramework;
    using PRIRORA.Routing.NetworkClient;
    using System.Linq;

    internal sealed class AutoRoutingTriggerSwitchAssignerFunction : TriggerSwitchAssignerFunction
    {
        private const string AutoRouteLegend = "Auto-route";

        /// <summary>
        /// Short legend; it always comes first in the legend pair that EnableAutoRouting shows.
        /// </summary>
        private const string AutoRouteShortLegend = "AuRt";

        /// <summary>
        /// Assigned by ConnectToServices on the action queue, and null until then.
        /// </summary>
        private IAccessesService<IAutoRouteQueryService> autoRouteQueryService;

        private IAccessesService<IAutoRoutingService> autoRoutingService;

        /// <summary>
        /// Every service call and legend change in this class is enqueued here rather than run on
        /// the caller's thread.
        /// </summary>
        private readonly PcActionQueue actionQueue;

        /// <summary>
        /// Becomes true only after both service connections are configured; if either throws, it
        /// stays false and ProcessInputSubjects and TriggerInput do nothing.
        /// </summary>
        private bool connectedToServices;

        /// <summary>
        /// Subject taken from the first query result; EnableAutoRouting looks up its name for the
        /// legend.
        /// </summary>
        private Subject autoRoutingSubject;

        /// <summary>
        /// Routes for the current subject; null before the first query result and after
        /// ClearAutoRoutes, and TriggerInput does nothing while it is null.
        /// </summary>
        private AutoRoute[] autoRoutes;

        private bool includeRoutingSubjectNameInLegend;

        public AutoRoutingTriggerSwitchAssignerFunction(string name) :
            base(name, AssignerRegularity.PerConsole, 0, 0,
                 LedStatus.On, LedStatus.Off, default(LedStatus?))
        {
            // By default the legend shows the subject name.
            IncludeRoutingSubjectNameInLegend = true;

            actionQueue = new PcActionQueue(
                "AutoRouting(" + Id + ")",
                traceSource,
                ThreadPriority.Normal);                
            // Connection is the first queued task. ProcessInputSubjects checks connectedToServices
            // before enqueuing, so subjects that arrive before the connection is made are dropped
            // rather than deferred.
            actionQueue.EnqueueTask(ConnectToServices);
        }


        /// <summary>
        /// Static, so all instances and both nested callback classes write to the same trace
        /// source.
        /// </summary>
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("AutoRoutingTriggerSwitchAssignerFunction");

        /// <summary>
        /// Shown while auto-routing is off, as a short and long pair in the same order as the
        /// enabled legends.
        /// </summary>
        private static readonly string[] noAutoRouteLegends = new string[] { "None", "No auto-route" };

        /// <summary>
        /// True only for a non-null collection with at least one subject.
        /// </summary>
        private static bool HasSubjects(SubjectCollection subjects)
        {

            if (subjects != null && subjects.Count > 0)
                return true;
            return false;
        }

        /// <summary>
        /// Each callback object is given this instance, so notifications from the services reach
        /// SetAutoRoutingSubject, SetAutoRoutes and ClearAutoRoutes. Exceptions are logged in full
        /// and not rethrown.
        /// </summary>
        private void ConnectToServices()
        {
            try
            {
                autoRouteQueryService =
                    ServiceConnector.ConfigureConnectionToRemoteService<IAutoRouteQueryService, IAutoRouteQueryServiceCallback, AutoRouteQueryServiceCallback>(new AutoRouteQueryServiceCallback(this));
                autoRoutingService =
                    ServiceConnector.ConfigureConnectionToRemoteService<IAutoRoutingService, IRoutingServiceCallback, AutoRoutingServiceCallback>(new AutoRoutingServiceCallback(this));
                // Set last, so it is true only when both assignments succeeded.
                connectedToServices = true;
            }
            catch (Exception s)
            {
                traceSource.TraceEvent(Diagnostics.TraceEventType.Error, 0, "ConnectToServices: {0}", s);
            }
        }

        private Subject AutoRoutingSubject
        {

            get
            {
                return autoRoutingSubject;
            }

            set
            {
                autoRoutingSubject = value;
            }
        }

        private AutoRoute[] AutoRoutes
        {

            get
            {
                return autoRoutes;
            }

            set
            {
                autoRoutes = value;
            }
        }

        /// <summary>
        /// Gets and sets a value that determines whether or not the name of the
        /// routing subject is appended to the legend when this auto-routing function
        /// is active.
        /// </summary>
        public bool IncludeRoutingSubjectNameInLegend
        {

            get
            {
                return includeRoutingSubjectNameInLegend;
            }

            set
            {
                includeRoutingSubjectNameInLegend = value;
            }
        }

        /// <summary>
        /// The routes are read before queuing, so the request uses the array that is current at
        /// trigger time even if a later query result replaces AutoRoutes.
        /// </summary>
        protected override void TriggerInput()
        {
            // No point triggering an input before the
            // remote services have been connected
            if (!connectedToServices)
                return;

            AutoRoute[] routes = AutoRoutes;
            if (routes == null)
                return;

            actionQueue.EnqueueTask(() =>
            {
                autoRoutingService.AccessService((routingService) =>
                {
                    // ToArray hands the service a copy of the captured array.
                    routingService.MakeAutoRoute(routes.ToArray(), int.MinValue);
                });
            });
        }

        /// <summary>
        /// Receives the subjects from each new configuration value. A null or empty collection
        /// disables the switch. Otherwise a query session is started first, and only then a routing
        /// session; if either StartSession returns false, the switch is disabled.
        /// </summary>
        public void ProcessInputSubjects(SubjectCollection subjects)
        {
            // Nothing can be done before the remote services
            // have been connected
            if (!connectedToServices)
                return;

            actionQueue.EnqueueTask(() =>
            {
                if (!HasSubjects(subjects))
                {
                    DisableAutoRouting();
                    return;
                }

                // Try to add session to network service
                try
                {
                    // Carries on to the routing service only if this access returns true; the
                    // lambda returns false after a failed query session.
                    if (!autoRouteQueryService.AccessService((networkService) =>
                    {
                        if (!networkService.StartSession(subjects))
                        {
                            DisableAutoRouting();
                            return false;
                        }
                        return true;
                    }))
                        return;

                    autoRoutingService.AccessService((routingService) =>
                    {
                        if (!routingService.StartSession(subjects, int.MinValue))
                        {
                            DisableAutoRouting();
                        }
                    });
                }
                catch (Exception s)
                {
                    // Only the exception message is logged here, unlike the other handlers, which
                    // log the whole exception.
                    traceSource.TraceEvent(Diagnostics.TraceEventType.Error, 0, "ProcessInputSubjects: {0}", s.Message);
                }
            });
        }

        /// <summary>
        /// Does nothing without a subject. Otherwise it asks the query service for the subject's
        /// name, marks the function valid and shows the auto-route legends. If no name comes back,
        /// the error is logged and validity and legends stay as they were.
        /// </summary>
        private void EnableAutoRouting()
        {
            Subject subject = AutoRoutingSubject;

            if (subject == null)
                return;
            actionQueue.EnqueueTask(() =>
            {
                autoRouteQueryService.AccessService((networkService) =>
                {
                    string subjectName = networkService.GetSubjectName(subject);

                    if (subjectName == null)
                    {
                        traceSource.TraceEvent(Diagnostics.TraceEventType.Error, 0,
                            "Session has started, but auto-routing function could not be enabled.");
                        return false;
                    }

                    // Only the first "Insert" in the name is shortened. For example, the subject
                    // name "Insert A" becomes "Ins A", so the long legend is "Auto-route Ins A"
                    // when IncludeRoutingSubjectNameInLegend is true, or just "Auto-route" when it
                    // is false.
                    AutoRoutingLegendCompactor compactor = new AutoRoutingLegendCompactor(subjectName);

                    // Show compacted routing subject name
                    string nameForLegend = IncludeRoutingSubjectNameInLegend ?
                                         String.Format("{0} {1}", AutoRouteLegend, compactor)
                                         : AutoRouteLegend;

                    SetValidity(true);
                    ReplaceLegends(new string[] { AutoRouteShortLegend, nameForLegend }, true);
                    return true;
                });
            });
        }

        /// <summary>
        /// Queued on actionQueue, so it runs in order with EnableAutoRouting whichever thread calls it.
        /// </summary>
        private void DisableAutoRouting()
        {
            actionQueue.EnqueueTask(() =>
            {
                // Reapplying this when already disabled just sets the same validity and legends
                // again.
                SetValidity(false);

                ReplaceLegends(noAutoRouteLegends, true);
            });
        }

        /// <summary>
        /// Called from the query callback. The subject is stored first, so a null subject clears it
        /// and disables the switch without touching the routes.
        /// </summary>
        private void SetAutoRoutingSubject(Subject subject, IEnumerable<AutoRoute> routes)
        {
            AutoRoutingSubject = subject;

            if (AutoRoutingSubject == null)
            {
                DisableAutoRouting();
                return;
            }

            SetAutoRoutes(routes);
        }

        /// <summary>
        /// ToArray throws on a null sequence, and the calling callback catches and logs that
        /// exception. An empty list disables the switch; any routes enable it with the currently
        /// stored subject.
        /// </summary>
        private void SetAutoRoutes(IEnumerable<AutoRoute> routes)
        {
            AutoRoutes = routes.ToArray();

            if (AutoRoutes == null || AutoRoutes.Length == 0)
            {
                DisableAutoRouting();
                return;
            }                
            EnableAutoRouting();
        }

        /// <summary>
        /// The subject is kept; only the routes are dropped, so TriggerInput does nothing until new
        /// routes arrive.
        /// </summary>
        private void ClearAutoRoutes()
        {
            AutoRoutes = null;
            DisableAutoRouting();
        }

        /// <summary>
        /// Passes query-service notifications to the owner. Each handler sets a thread debug name,
        /// logs any exception instead of letting it reach the service, and clears the name in
        /// finally.
        /// </summary>
        private class AutoRouteQueryServiceCallback : ServiceCallback<IAutoRouteQueryService>, IAutoRouteQueryServiceCallback
        {
            private readonly AutoRoutingTriggerSwitchAssignerFunction owner;

            public AutoRouteQueryServiceCallback(AutoRoutingTriggerSwitchAssignerFunction owner)
            {
                this.owner = owner;
            }

            void IAutoRouteQueryServiceCallback.ProcessMessage(MsgEventArgs e)
            {
                try
                {
                    ThreadManager.AddAndSetDebugName("AutoRouteQueryServiceCallback.ProcessMessage");
                    owner.SendMessage(e);
                }
                catch (Exception exception)
                {
                    traceSource.TraceEvent(Diagnostics.TraceEventType.Error, 0, string.Format("ProcessMessage: Encountered exception: {0}", exception));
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

                    // Only the first subject and the first result are used; an empty subjects or
                    // results array throws IndexOutOfRangeException, which the catch below logs.
                    Subject subject = subjects.ToArray()[0];
                    owner.SetAutoRoutingSubject(subject, results[0].AutoRoutes);
                }
                catch (Exception exception)
                {
                    traceSource.TraceEvent(Diagnostics.TraceEventType.Error, 0, string.Format("HandleQueryResults: Encountered exception: {0}", exception));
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

                    // An empty results array gives null, and nothing changes.
                    SubjectAndAutoRoutes subjectAutoRoutes = results.FirstOrDefault();

                    if (subjectAutoRoutes != null)
                    {
                        // Only the routes are replaced; the subject from the earlier query result
                        // is kept and used for the legend.
                        owner.SetAutoRoutes(subjectAutoRoutes.AutoRoutes);
                    }
                }
                catch (Exception exception)
                {
                    traceSource.TraceEvent(Diagnostics.TraceEventType.Error, 0, string.Format("HandleRefreshedResults: Encountered exception: {0}", exception));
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

                    // The contents of the removed results are not inspected; any removal clears
                    // the routes and disables the switch.
                    owner.ClearAutoRoutes();
                }
                catch (Exception exception)
                {
                    traceSource.TraceEvent(Diagnostics.TraceEventType.Error, 0, string.Format("HandleRemovedResults: Encountered exception: {0}", exception));
                }
                finally
                {
                    ThreadManager.ClearDebugName();
                }
            }
        }

        /// <summary>
        /// Only forwards routing-service messages to the owner, with the same debug-name and
        /// logging pattern as the query callback.
        /// </summary>
        private class AutoRoutingServiceCallback : ServiceCallback<IAutoRoutingService>, IRoutingServiceCallback
        {
            private readonly AutoRoutingTriggerSwitchAssignerFunction owner;

            public AutoRoutingServiceCallback(AutoRoutingTriggerSwitchAssignerFunction owner)
            {
                this.owner = owner;
            }

            void IRoutingServiceCallback.ProcessMessage(MsgEventArgs e)
            {
                try
                {
                    ThreadManager.AddAndSetDebugName("AutoRoutingServiceCallback.ProcessMessage");
                    owner.SendMessage(e);
                }
                catch (Exception exception)
                {
                    traceSource.TraceEvent(Diagnostics.TraceEventType.Error, 0, string.Format("ProcessMessage: Encountered exception: {0}", exception));
                }
                finally
                {
                    ThreadManager.ClearDebugName();
                }
            }
        }
    }
}
