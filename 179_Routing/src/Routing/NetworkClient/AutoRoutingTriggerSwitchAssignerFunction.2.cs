/*
 * Ties an output trigger switch to two remote services, one that queries auto-routes and one that
 * makes them. The constructor queues the connection to both services on a private action queue,
 * and later service calls go through that queue too. ProcessInputSubjects opens sessions on both
 * services. The query callback then delivers a subject and its routes, which either enable the
 * switch with a subject legend or show the "no auto-route" legends. Pressing the switch
 * (TriggerInput) asks the routing service to make the stored routes.
 */
using Routing.NetworkClient;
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
using System.Threading;

namespace Routing.NetworkClient
{
    internal sealed class AutoRoutingTriggerSwitchAssignerFunction : TriggerSwitchAssignerFunction
    {
        /// <summary>
        /// The short legend is paired with LongLegend, and LongLegend may carry the compacted
        /// subject name after it.
        /// </summary>
        private const string ShortLegend = "AuRt";
        private const string LongLegend = "Auto-route";

        /// <summary>
        /// This stays unassigned until ConnectToServices succeeds on the queue, so callers check
        /// connectedToServices before touching either service field.
        /// </summary>
        private IAccessesService<IAutoRouteQueryService> autoRouteQueryService;
        private IAccessesService<IAutoRoutingService> autoRoutingService;

        /// <summary>
        /// ConnectToServices is the first task enqueued, in the constructor, so service work queued
        /// later follows it rather than running on the caller's thread.
        /// </summary>
        private readonly PcActionQueue actionQueue;

        /// <summary>
        /// This becomes true only when both connections are configured without an exception. If
        /// either throws, it stays false, nothing in this class sets it again, and TriggerInput and
        /// ProcessInputSubjects then do nothing.
        /// </summary>
        private bool connectedToServices;
        private Subject autoRoutingSubject;
        /// <summary>
        /// This is null before any query result and after ClearAutoRoutes; TriggerInput skips the
        /// request while it is null.
        /// </summary>
        private AutoRoute[]? autoRoutes;
        private bool includeRoutingSubjectNameInLegend;

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("AutoRoutingTriggerSwitchAssignerFunction");

        /// <summary>
        /// These are ordered like the ShortLegend and LongLegend pair, so ReplaceLegends gets the
        /// same short-then-long layout either way.
        /// </summary>
        private static readonly string[] NoAutoRouteLegends = { "None", "No auto-route" };


        /// <summary>
        /// The constructor turns the subject name in the legend on by default and queues the
        /// connection, so services are not usable until that task has run.
        /// </summary>
        public AutoRoutingTriggerSwitchAssignerFunction(string name)
            : base(name, AssignerRegularity.Output, 0, 0, LedStatus.FastFlash, LedStatus.Flash, null, LedColourType.Red, null)
        {
            this.IncludeRoutingSubjectNameInLegend = true;

            this.actionQueue = new PcActionQueue("AutoRouting(" + Id + ")", trace, ThreadPriority.Normal);
            this.actionQueue.EnqueueTask(ConnectToServices);
        }
        /// <summary>
        /// A null collection and an empty one are both treated as having no subjects.
        /// </summary>
        private static bool HasSubjects(SubjectCollection? subjects)
        => subjects is not null && subjects.Count > 0;



        /// <summary>
        /// The callback objects are given this instance so that notifications from the remote
        /// services reach SetAutoRoutingSubject, SetAutoRoutes, ClearAutoRoutes and SendMessage.
        /// </summary>
        private void ConnectToServices()
        {
            try
            {
                this.autoRouteQueryService = ServiceConnector.ConfigureConnectionToRemoteService<IAutoRouteQueryService, IAutoRouteQueryServiceCallback, AutoRouteQueryServiceCallback>(new AutoRouteQueryServiceCallback(this));
                this.autoRoutingService = ServiceConnector.ConfigureConnectionToRemoteService<IAutoRoutingService, IRoutingServiceCallback, AutoRoutingServiceCallback>(new AutoRoutingServiceCallback(this));
                this.connectedToServices = true;
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "ConnectToServices: {0}", new object[] { ex });
            }
        }

        private Subject? AutoRoutingSubject
        {
            get => this.autoRoutingSubject;
            set => this.autoRoutingSubject = value;
        }

        private AutoRoute[]? AutoRoutes
        {
            get => this.autoRoutes;
            set => this.autoRoutes = value;
        }

        public bool IncludeRoutingSubjectNameInLegend
        {
            get => this.includeRoutingSubjectNameInLegend;
            set => this.includeRoutingSubjectNameInLegend = value;
        }


        /// <summary>
        /// The current array is captured in a local before queuing, so a later ClearAutoRoutes
        /// cannot turn it to null inside the queued task. ToArray then sends a fresh copy to the
        /// service.
        /// </summary>
        protected override void TriggerInput()
        {
            if (!this.connectedToServices)
                return;

            AutoRoute[]? autoRouteArray = AutoRoutes;
            if (autoRouteArray is not null)
                actionQueue.EnqueueTask(delegate
                {
                    autoRoutingService.AccessService(delegate (IAutoRoutingService svc)
                        {
                            svc.MakeAutoRoute(autoRouteArray.ToArray(), int.MinValue);
                        });
                });
        }


        /// <summary>
        /// Null or empty subjects show the "no auto-route" legends without contacting either
        /// service. Otherwise the query session must start first; if it fails, the routing session
        /// is not attempted. The query results arrive later through HandleQueryResults.
        /// </summary>
        public void ProcessInputSubjects(SubjectCollection? subjects)
        {
            if (!this.connectedToServices)
                return;

            actionQueue.EnqueueTask(delegate
            {
                if (!HasSubjects(subjects))
                {
                    ShowNoAutoRoute();
                    return;
                }

                try
                {
                    // The bool returned by the delegate comes back from AccessService, and false
                    // stops the task before the routing session.
                    if (!autoRouteQueryService.AccessService((IAutoRouteQueryService svc) =>
                    {
                        if (!svc.StartSession(subjects))
                        {
                            ShowNoAutoRoute();
                            return false;
                        }

                        return true;
                    }))
                        return;

                    autoRoutingService.AccessService(delegate (IAutoRoutingService svc)
                    {
                        if (!svc.StartSession(subjects, int.MinValue))
                            ShowNoAutoRoute();
                    });
                }
                catch (Exception ex)
                {
                    // Only the exception message is traced here, unlike ConnectToServices, which
                    // logs the whole exception.
                    trace.TraceEvent(TraceEventType.Error, 0, "ProcessInputSubjects: {0}", new object[] { ex.Message });
                }
            });
        }

        /// <summary>
        /// The subject's display name is fetched on the queue. A null name leaves the switch's
        /// validity and legends unchanged and traces an error. Otherwise the switch becomes valid
        /// with ShortLegend and either LongLegend alone or LongLegend, a space and the compactor's
        /// string form.
        /// </summary>
        private void EnableAutoRouting()
        {
            Subject? subject = this.AutoRoutingSubject;
            if (subject is null)
                return;

            actionQueue.EnqueueTask(delegate
            {
                autoRouteQueryService.AccessService(delegate (IAutoRouteQueryService svc)
                {
                    string subjectName = svc.GetSubjectName(subject);

                    if (subjectName is null)
                    {
                        trace.TraceEvent(TraceEventType.Error, 0, "Session has started, but auto-routing function could not be enabled.");
                        return false;
                    }

                    AutoRoutingLegendCompactor autoRoutingLegendCompactor = new(subjectName);
                    string legend = IncludeRoutingSubjectNameInLegend ? $"{LongLegend} {autoRoutingLegendCompactor}" : LongLegend;

                    SetValidity(true);
                    ReplaceLegends(new[] { ShortLegend, legend }, true);

                    return true;
                });
            });
        }

        /// <summary>
        /// This runs on whichever thread calls it. ClearAutoRoutes queues it, while
        /// SetAutoRoutingSubject and SetAutoRoutes call it directly from a callback.
        /// </summary>
        private void ShowNoAutoRoute()
        {
            this.SetValidity(false);
            this.ReplaceLegends(NoAutoRouteLegends, true);
        }


        /// <summary>
        /// A null subject shows the "no auto-route" legends and leaves AutoRoutes as it was. A
        /// non-null subject has its routes checked by SetAutoRoutes.
        /// </summary>
        private void SetAutoRoutingSubject(Subject? subject, IEnumerable<AutoRoute>? routes)
        {
            this.AutoRoutingSubject = subject;

            if (this.AutoRoutingSubject is null)
                ShowNoAutoRoute();
            else
                SetAutoRoutes(routes);
        }

        private void SetAutoRoutes(IEnumerable<AutoRoute>? routes)
        {
            // The routes are copied, so later changes to the caller's sequence do not alter what
            // TriggerInput sends. An empty result takes the ShowNoAutoRoute branch.
            this.AutoRoutes = routes.ToArray();

            if (this.AutoRoutes is not null && this.AutoRoutes.Length > 0)
                EnableAutoRouting();
            else
                ShowNoAutoRoute();
        }

        /// <summary>
        /// The routes are dropped at once so that a trigger arriving in the meantime sends nothing,
        /// while the display update waits its turn on the queue.
        /// </summary>
        private void ClearAutoRoutes()
        {
            this.AutoRoutes = null;
            actionQueue.EnqueueTask(ShowNoAutoRoute);
        }

        /// <summary>
        /// This receives query-service notifications and passes them to the owner. Each handler
        /// catches and traces its own exceptions rather than letting them leave the callback.
        /// </summary>
        private class AutoRouteQueryServiceCallback : ServiceCallback<IAutoRouteQueryService>, IAutoRouteQueryServiceCallback
        {
            private readonly AutoRoutingTriggerSwitchAssignerFunction owner;

            public AutoRouteQueryServiceCallback(AutoRoutingTriggerSwitchAssignerFunction owner)
            {
                this.owner = owner;
            }

            void IAutoRouteQueryServiceCallback.ProcessMessage(MsgEventArgs args)
            {
                try
                {
                    ThreadManager.AddAndSetDebugName("AutoRouteQueryServiceCallback.ProcessMessage");
                    this.owner.SendMessage(args);
                }
                catch (Exception ex)
                {
                    AutoRoutingTriggerSwitchAssignerFunction.trace.TraceEvent(TraceEventType.Error, 0, string.Format("ProcessMessage: Encountered exception: {0}", ex));
                }
                finally
                {
                    ThreadManager.ClearDebugName();
                }
            }

            /// <summary>
            /// Only the first subject is used, paired by position with results[0]. An empty or null
            /// array throws, the exception is traced, and the owner's state is left unchanged.
            /// </summary>
            void IAutoRouteQueryServiceCallback.HandleQueryResults(SubjectCollection? subjects, SubjectAndAutoRoutes[]? results)
            {
                try
                {
                    ThreadManager.AddAndSetDebugName("AutoRouteQueryServiceCallback.HandleQueryResults");
                    Subject? subject = subjects.ToArray()[0];
                    this.owner.SetAutoRoutingSubject(subject, results[0].AutoRoutes);
                }
                catch (Exception ex)
                {
                    AutoRoutingTriggerSwitchAssignerFunction.trace.TraceEvent(TraceEventType.Error, 0, string.Format("HandleQueryResults: Encountered exception: {0}", ex));
                }
                finally
                {
                    ThreadManager.ClearDebugName();
                }
            }

            /// <summary>
            /// FirstOrDefault makes an empty array a no-op. Otherwise only the routes are replaced
            /// and the current subject is kept.
            /// </summary>
            void IAutoRouteQueryServiceCallback.HandleRefreshedResults(SubjectAndAutoRoutes[]? results)
            {
                try
                {
                    ThreadManager.AddAndSetDebugName("AutoRouteQueryServiceCallback.HandleRefreshedResults");

                    var subjectAndAutoRoutes = results.FirstOrDefault();

                    if (subjectAndAutoRoutes is not null)
                        this.owner.SetAutoRoutes(subjectAndAutoRoutes.AutoRoutes);
                }
                catch (Exception ex)
                {
                    AutoRoutingTriggerSwitchAssignerFunction.trace.TraceEvent(TraceEventType.Error, 0, string.Format("HandleRefreshedResults: Encountered exception: {0}", ex));
                }
                finally
                {
                    ThreadManager.ClearDebugName();
                }
            }

            /// <summary>
            /// Any removal notification clears all stored routes, whatever the contents of results.
            /// </summary>
            void IAutoRouteQueryServiceCallback.HandleRemovedResults(SubjectAndAutoRoutes[]? results)
            {
                try
                {
                    ThreadManager.AddAndSetDebugName("AutoRouteQueryServiceCallback.HandleRemovedResults");
                    this.owner.ClearAutoRoutes();
                }
                catch (Exception ex)
                {
                    AutoRoutingTriggerSwitchAssignerFunction.trace.TraceEvent(TraceEventType.Error, 0, string.Format("HandleRemovedResults: Encountered exception: {0}", ex));
                }
                finally
                {
                    ThreadManager.ClearDebugName();
                }
            }
        }

        /// <summary>
        /// The routing-service callback only forwards messages to the owner.
        /// </summary>
        private class AutoRoutingServiceCallback : ServiceCallback<IAutoRoutingService>, IRoutingServiceCallback
        {
            private readonly AutoRoutingTriggerSwitchAssignerFunction owner;

            public AutoRoutingServiceCallback(AutoRoutingTriggerSwitchAssignerFunction owner)
            {
                this.owner = owner;
            }

            void IRoutingServiceCallback.ProcessMessage(MsgEventArgs args)
            {
                try
                {
                    ThreadManager.AddAndSetDebugName("AutoRoutingServiceCallback.ProcessMessage");
                    this.owner.SendMessage(args);
                }
                catch (Exception ex)
                {
                    AutoRoutingTriggerSwitchAssignerFunction.trace.TraceEvent(TraceEventType.Error, 0, string.Format("ProcessMessage: Encountered exception: {0}", ex));
                }
                finally
                {
                    ThreadManager.ClearDebugName();
                }
            }
        }
    }
}
