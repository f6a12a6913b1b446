using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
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
using IService = PRIRORA.Routing.Remote.IService;

namespace Routing.NetworkClient
{
    /// <summary>
    /// Auto-routing trigger switch assigner function
    /// </summary>
    internal sealed class AutoRoutingTriggerSwitchAssignerFunction : TriggerSwitchAssignerFunction
    {
        #region Private State and Constants

        private const string AutoRouteOnLegend = "Auto-route";
        private const string AutoRouteOffLegend = "AuRt";

        private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("ViewModel.Routing.AutoRoutingTriggerSwitchAssignerFunction");

        /// <summary>
        /// Legends when the subjects are invalid (plus None and Disable)
        /// </summary>
        private static readonly string[] InvalidSubjectLegends = new[] { "None", "No auto-route" };

        private IAccessesService<IAutoRouteQueryService> queryService;
        private IAccessesService<IAutoRoutingService> routingService;

        /// <summary>
        /// A serial queue to handle the functions execution in an ordered manner. This removes the need for any locking mechanism
        /// Each new item is enqueued by calling EnqueueTask
        /// </summary>
        private readonly PcQueue queue;

        private bool enabled;
        private Subject autoRoutableSubject;
        private Address[] autoRoutableAddresses;

        private bool includeRoutingSubjectNameInLegend;
        #endregion

        #region Public Methods

        public AutoRoutingTriggerSwitchAssignerFunction(string captionID)
            : base(captionID, AssignerRegularity.Static, 0, 0,  LedStatus.YellowFlashSlow, LedStatus.YellowFlashVerySlow, null)
        {
            IncludeRoutingSubjectNameInLegend = true;
            // The queue name includes Id so each instance's worker is distinguishable in traces.
            queue = new PcQueue("AutoRouting(" + Id + ")", TraceSource, ThreadPriority.Normal);

            // Connecting runs on the queue, so the constructor returns before the remote services
            // are reached; the first queued task is always the connection.
            queue.EnqueueTask(ConnectToServices);
        }
        #endregion
        #region Private Methods

        #region Infrastructure & Session Control

        /// <summary>
        /// Determines whether the sessions are valid by checking the collection of subjects are not null and it contains at least one subject
        /// </summary>
        /// <param name="sessionSubjects">Collection of subjects that represent the current session which may be null or have no subjects (indicating an invalid session)</param>
        /// <returns>True if the session is valid, False otherwise</returns>
        private static bool IsSessionValid(SubjectCollection sessionSubjects)
        {
            return sessionSubjects != null && sessionSubjects.Count > 0;
        }
        #endregion Infrastructure & Session Control

        /// <summary>
        /// Connects to the query and routing services.
        /// </summary>
        private void ConnectToServices()
        {
            try
            {
                //Create an instance of the callback class, passing in the method on which to store the pointer to the services
                queryService = ServiceConnector.ConfigureConnectionToRemoteService<IAutoRouteQueryService, IQueryServiceCallback, QueryCallback>(new QueryCallback(this));
                routingService = ServiceConnector.ConfigureConnectionToRemoteService<IAutoRoutingService, IRoutingServiceCallback, RoutingCallback>(new RoutingCallback(this));
                // Set only after both connections are configured; if either throws, enabled stays
                // false and every trigger and attach request is ignored.
                enabled = true;
            }
            catch (Exception ex)
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "ConnectToServices: {0}", ex);
            }
        }

        #region Session

        private Subject AutoRoutingSubject
        {
            get { return autoRoutableSubject; }
            set { autoRoutableSubject = value; }
        }

        private Address[] AutoRoutableAddresses
        {
            get { return autoRoutableAddresses; }
            set { autoRoutableAddresses = value; }
        }
        #endregion Session

        #region Routing Subject
        /// <summary>
        /// Gets corresponding to the configuration property siwtch setting for including routing subject in legend.
        /// </summary>
        public bool IncludeRoutingSubjectNameInLegend
        {
            get { return includeRoutingSubjectNameInLegend; }
            set { includeRoutingSubjectNameInLegend = value; }
        }
        #endregion Routing Subject

        #region Routing Records

        protected override void TriggerInput()
        {
            // Until ConnectToServices has succeeded the service fields may still be null, so
            // nothing is routed.
            if (!enabled)
            {
                return;
            }

            //If the session is enabled, the subject is set and there are addresses the proceed to auto-route
            var addresses = AutoRoutableAddresses;
            if (addresses != null)
            {
                // addresses is captured before enqueueing, so a later refresh or clear does not
                // change this route request; ToArray passes a fresh copy to the service.
                queue.EnqueueTask(() => routingService.AccessService(routing => routing.MakeAutoRoute(addresses.ToArray(), int.MinValue)));
            }
        }
        #endregion Routing Records

        #region Input/Output Events
        /// <summary>
        /// Starts the query and routing sessions for the given subjects
        /// </summary>
        /// <param name="sessionSubjects">The session subjects.</param>
        public void AttachXmlFile(SubjectCollection sessionSubjects)
        {
            if (!enabled)
            {
                return;
            }

            // All session work runs on the serial queue, so session starts, legend updates and
            // routes run one at a time in the order they were enqueued.
            queue.EnqueueTask(() =>
            {
                // A null or empty collection shows the invalid legends without contacting either
                // service.
                if (!IsSessionValid(sessionSubjects))
                {
                    ShowInvalidSubject();
                    return;
                }

                try
                {
                    // The routing session is started only if the query session started; a false
                    // result from the query side stops here.
                    if (!queryService.AccessService(query =>
                    {
                        if (!((IService)query).StartSession(sessionSubjects, int.MinValue))
                        {
                            ShowInvalidSubject();
                            return false;
                        }
                        return true;
                    }))
                    {
                        return;
                    }

                    routingService.AccessService(routing =>
                    {
                        if (!((IService)routing).StartSession(sessionSubjects, int.MinValue))
                        {
                            ShowInvalidSubject();
                        }
                    });
                }
                catch (Exception ex)
                {
                    // Only the message is traced here, unlike ConnectToServices, which traces the
                    // whole exception.
                    TraceSource.TraceEvent(TraceEventType.Error, 0, "ProcessInputSubjects: {0}", ex.Message);
                }
            });
        }
        #endregion Input/Output Events

        #region Query Session Reaction Methods

        private void ShowAutoRouteLegends()
        {
            //Subject can be null sometimes if the power down during session startup
            var subject = AutoRoutingSubject;
            // A null subject leaves the current legends unchanged.
            if (subject == null)
            {
                return;
            }

            // The name lookup is queued rather than run inline, so it happens after any task
            // already waiting, such as a session start.
            queue.EnqueueTask(() =>
            {
                //Get the name of the subject
                queryService.AccessService(query =>
                {
                    var name = query.GetSubjectName(subject);
                    // With no name the legends and validity are left as they were and only an
                    // error is traced.
                    if (name == null)
                    {
                        TraceSource.TraceEvent(TraceEventType.Error, 0, "Session has started, but auto-routing function could not be enabled.");
                        return false;
                    }

                    var route = new AutoRoutingLegendCompactor(name);

                    // For example, with the setting on, the legend reads "Auto-route " followed by
                    // the compacted subject name.
                    string autostartLegend = IncludeRoutingSubjectNameInLegend ? String.Format("{0} {1}", AutoRouteOnLegend, route) : AutoRouteOnLegend;
                    SetValidity(true);

                    // The two legends are the off and on states, in that order.
                    ReplaceLegends(new[] { AutoRouteOffLegend, autostartLegend }, true);
                    return true;
                });
            });
        }

        /// <summary>
        /// Marks the function invalid and shows the invalid subject legends.
        /// </summary>
        private void ShowInvalidSubject()
        {
            SetValidity(false);
            ReplaceLegends(InvalidSubjectLegends, true);
        }

        private void SetSubject(Subject subject, IEnumerable<Address> addresses)
        {
            AutoRoutingSubject = subject;
            // A null subject clears nothing else; previous addresses are kept but the function
            // shows as invalid.
            if (AutoRoutingSubject == null)
            {
                ShowInvalidSubject();
                return;
            }

            UpdateAddresses(addresses);
        }

        private void UpdateAddresses(IEnumerable<Address> addresses)
        {
            // addresses must not be null, since ToArray is called before the check; an empty
            // result counts as invalid.
            AutoRoutableAddresses = addresses.ToArray();
            if (AutoRoutableAddresses == null || AutoRoutableAddresses.Length == 0)
            {
                ShowInvalidSubject();
                return;
            }
            // Valid addresses update the legend, which needs AutoRoutingSubject to have been set
            // by SetSubject.
            ShowAutoRouteLegends();
        }

        private void ClearAddresses()
        {
            // With addresses null, TriggerInput does nothing until new results arrive.
            AutoRoutableAddresses = null;
            queue.EnqueueTask(ShowInvalidSubject);
        }
        #endregion Query Session Reaction Methods
        #endregion

        #region Callback
        /// <summary>
        /// Query Callback which passes back to the Trigger Switch
        /// </summary>
        private class QueryCallback : ServiceCallback<IAutoRouteQueryService>, IQueryServiceCallback
        {
            private readonly AutoRoutingTriggerSwitchAssignerFunction instance;

            public QueryCallback(AutoRoutingTriggerSwitchAssignerFunction instance)
            {
                this.instance = instance;
            }

            void IQueryServiceCallback.ProcessMessage(MsgEventArgs msgEventArgs)
            {
                instance.SendMessage(msgEventArgs);
            }

            void IQueryServiceCallback.HandleQueryResults(SubjectCollection subjects, SubjectAndQueryResults[] subjectResults, int userId)
            {
                //Only one Subject should have been searched for, therefore only one result can be returned
                for (int i = 0; i < subjectResults.Length; i++)
                {
                    // subjects and subjectResults are paired by index, so subjects must hold at
                    // least as many entries as subjectResults. CloneSubjects is called once per
                    // result.
                    instance.SetSubject(subjects.CloneSubjects()[i], subjectResults[i].QueryResults.GetAddresses());
                }
            }

            void IQueryServiceCallback.HandleRefreshedResults(SubjectAndQueryResults[] subjectResults, int userId)
            {
                //Subject can be null if launched with a session containing no properties
                var sourceId = subjectResults.FirstOrDefault();
                // An empty results array leaves the current addresses unchanged.
                if (sourceId != null)
                {
                    instance.UpdateAddresses(sourceId.QueryResults.GetAddresses());
                }
            }

            void IQueryServiceCallback.HandleRemovedResults(SubjectAndQueryResults[] subjectResults, int userId)
            {
                // Any removal clears all addresses, whatever subjects are listed.
                instance.ClearAddresses();
            }

            /// <summary>
            /// Handles the refreshed subjects.
            /// </summary>
            /// <param name="refreshedSubjects">The refreshed subjects.</param>
            /// <param name="userId">The user id.</param>
            void IQueryServiceCallback.HandleRefreshedSubjects(SubjectCollection refreshedSubjects, int userId)
            {
            }

            void IQueryServiceCallback.HandleIsSessionBusyChanged(bool isSessionBusy, int userId)
            {
            }
        }

        /// <summary>
        /// Routing Callback which passes back to the Trigger Switch
        /// </summary>
        private class RoutingCallback : ServiceCallback<IAutoRoutingService>, IRoutingServiceCallback
        {
            private readonly AutoRoutingTriggerSwitchAssignerFunction instance;

            public RoutingCallback(AutoRoutingTriggerSwitchAssignerFunction instance)
            {
                this.instance = instance;
            }

            void IRoutingServiceCallback.ProcessMessage(MsgEventArgs msgEventArgs)
            {
                instance.SendMessage(msgEventArgs);
            }
        }
        #endregion Callback
    }
}
