/*
 * Drives an auto-route trigger switch. It connects to a remote auto-route query service and a
 * routing service, and starts sessions on both for the subjects it is given. It keeps the subject
 * and addresses the query service reports back, and on trigger asks the routing service to route
 * to those addresses. Remote calls run as tasks on one PcQueue owned by the instance, starting
 * with the connection task queued in the constructor. Two nested callback classes feed service
 * notifications back through the owner's setters, which switch validity and legends between the
 * auto-route and no-auto-route states.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading;

using PRIRORA.AssignerLib;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.Routing.NetworkClient;
using PRIRORA.Routing.Remote;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.Routing.Remote.Routing;
using PRIRORA.RemotingFramework;
using PRIRORA.UtilsLib;

namespace Routing.NetworkClient
{
    /// <summary>
    /// Trigger switch function for automatic routing
    /// </summary>
    sealed class AutoRoutingTriggerSwitchAssignerFunction
                                   : TriggerSwitchAssignerFunction
    {
        #region Constructors

        /// <summary>
        /// AutoRoutingTriggerSwitchAssignerFunction constructor
        /// </summary>
        public AutoRoutingTriggerSwitchAssignerFunction(string name)
            : base(name,
                   AssignerRegularity.Slow,
                   0,
                   0,
                   LedStatus.Red,
                   LedStatus.AmberFlashing,
                   null)
        {
            // Set on by default, so the long legend carries the compacted routing subject name
            // unless a caller turns it off.
            IncludeRoutingSubjectNameInLegend = true;

            // The queue name embeds the instance Id, so queues of different instances get distinct
            // names.
            taskQueue =
                new PcQueue("AutoRouting(" + this.Id + ")", _Default, ThreadPriority.Normal);

            // Connecting is the first task queued. Until it succeeds, servicesConnected stays
            // false and both TriggerInput and ProcessInputSubjects return without queuing work.
            taskQueue.EnqueueTask(ConnectToServices);
        }

        #endregion

        #region Constants

        const string ShortLegend = "AuRt";

        const string LongLegend = "Auto-route";

        static readonly SeverityTraceSource _Default =
            new SeverityTraceSource(
                "ViewModel.Routing.AutoRoutingTriggerSwitchAssignerFunction");

        /// <summary>
        /// Short and long legends shown while auto-routing is unavailable, in the same order as the
        /// pair built in EnableAutoRouting.
        /// </summary>
        static readonly string[] NoAutoRouteLegends = { "None", "No auto-route" };

        #endregion

        #region Fields

        IAccessesService<IAutoRouteQueryService> queryService;
        IAccessesService<IAutoRoutingService> routingService;
        readonly PcQueue taskQueue;
        /// <summary>
        /// Set only after both connections are configured. A failure in ConnectToServices leaves it
        /// false, and nothing in this class tries to connect again.
        /// </summary>
        bool servicesConnected;
        Subject autoRoutingSubject;
        /// <summary>
        /// Null after results are removed. Otherwise it holds a copy of the latest addresses
        /// reported by the query service, which TriggerInput reads.
        /// </summary>
        Address[] autoRoutableAddresses;
        bool includeRoutingSubjectNameInLegend;

        #endregion

        #region Methods

        /// <summary>
        /// Null and zero-length collections both count as empty, which ProcessInputSubjects treats
        /// as a reason to disable the switch.
        /// </summary>
        static bool HasSubjects(SubjectCollection subjects)
        {
            return subjects != null &&
                   subjects.Subjects.Length != 0;
        }

        void ConnectToServices()
        {
            try
            {
                queryService =
                    ServiceConnector
                        .ConfigureConnectionToRemoteService<
                            IAutoRouteQueryService,
                            IQueryServiceCallback, QueryCallback>(
                                new QueryCallback(this));

                routingService =
                    ServiceConnector
                        .ConfigureConnectionToRemoteService<
                            IAutoRoutingService,
                            IRoutingServiceCallback, RoutingCallback>(
                                new RoutingCallback(this));

                // Reached only if both calls above return without throwing, so one failed
                // connection leaves the flag false even if the other succeeded.
                servicesConnected = true;
            }
            catch (Exception ex)
            {
                _Default.TraceEvent(TraceEventType.Error,
                                    0,
                                    "ConnectToServices: {0}", ex);
            }
        }

        #region Properties
        Subject AutoRoutingSubject { get { return autoRoutingSubject; } set { autoRoutingSubject = value; } }
        Address[] AutoRoutableAddresses { get { return autoRoutableAddresses; } set { autoRoutableAddresses = value; } }

        /// <summary>
        /// Gets or sets a value indicating whether to 
        /// include the routing subject name in the legend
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

        #endregion

        #region Private Interface

        protected override void TriggerInput()
        {
            if (!servicesConnected)
            {
                return;
            }

            // Reads the property once, so the queued task keeps this array even if
            // ClearAutoRoutableAddresses sets it to null before the task runs. ToArray then hands
            // the service its own copy.
            var addresses = AutoRoutableAddresses;
            if (addresses != null)
            {
                taskQueue.EnqueueTask(
                    () =>
                        routingService.AccessService(
                            serviceRoutingService =>
                                serviceRoutingService
                                    .MakeAutoRoute(addresses.ToArray())));
            }
        }

        public void ProcessInputSubjects(SubjectCollection subjects)
        {
            if (!servicesConnected)
            {
                return;
            }
            taskQueue.EnqueueTask(
                () =>
                {
                    // Checked inside the task, so a null or empty collection disables the switch
                    // in queue order, after any earlier queued work.
                    if (!HasSubjects(subjects))
                    {
                        DisableAutoRouting();
                        return;
                    }

                    try
                    {
                        var serviceDidStart
                            = queryService.AccessService(
                                serviceQueryService =>
                                {
                                    // The routing session is started only when the query session
                                    // starts. A refused query session disables the switch, and the
                                    // false result makes the task stop before it touches the
                                    // routing service.
                                    if (!serviceQueryService.StartSession(subjects))
                                    {
                                        DisableAutoRouting();
                                        return false;
                                    }

                                    return true;
                                });

                        if (!serviceDidStart)
                        {
                            return;
                        }

                        routingService.AccessService(
                            serviceRoutingService =>
                            {
                                if (!serviceRoutingService.StartSession(subjects))
                                {
                                    DisableAutoRouting();
                                }
                            });
                    }
                    catch (Exception ex)
                    {
                        // Only the exception message is traced here, whereas ConnectToServices
                        // traces the whole exception. The catch itself disables nothing.
                        _Default.TraceEvent(TraceEventType.Error,
                            0,
                            "ProcessInputSubjects: {0}", ex.Message);
                    }
                });
        }

        void EnableAutoRouting()
        {
            // Captured before queuing, so the name lookup uses the subject current at call time.
            // With no subject, nothing is queued and the legends are left unchanged.
            var subject = AutoRoutingSubject;
            if (subject == null) return;

            taskQueue.EnqueueTask(
                () =>
                    queryService.AccessService(
                        serviceQueryService =>
                        {
                            // Get routing subject's name
                            var name = serviceQueryService.GetSubjectName(subject);

                            // A null name leaves validity and legends as they were and only traces
                            // an error. The boolean returned from this lambda is not used by
                            // EnableAutoRouting.
                            if (name == null)
                            {
                                _Default.TraceEvent(
                                    TraceEventType.Error,
                                    0,
                                    "Session has started, but auto-routing function could not be enabled.");

                                return false;
                            }

                            var compactStatus = new AutoRoutingLegendCompactor(name);
                            // With the flag on, the long legend becomes "Auto-route", a space and
                            // the compactor's string form, for example "Auto-route X" when the
                            // compactor renders as "X". With the flag off, it is just
                            // "Auto-route".
                            var s = IncludeRoutingSubjectNameInLegend
                                        ? string.Format("{0} {1}",
                                                        LongLegend,
                                                        compactStatus )
                                        : LongLegend;

                            // Validity is set before the legends are replaced, matching the order
                            // in DisableAutoRouting.
                            SetValidity(true);
                            ReplaceLegends(new[]
                                           {
                                               ShortLegend,
                                               s
                                           }, true);

                            return true;
                        }));
        }

        /// <summary>
        /// Runs on whichever thread calls it. It is queued from ClearAutoRoutableAddresses and
        /// ProcessInputSubjects, but called directly from the setters reached through query
        /// callbacks.
        /// </summary>
        void DisableAutoRouting()
        {
            SetValidity(false);
            ReplaceLegends(NoAutoRouteLegends, true);
        }

        void SetAutoRoutingSubject(Subject subject, IEnumerable<Address> addresses)
        {
            AutoRoutingSubject = subject;

            // A null subject disables the switch but leaves AutoRoutableAddresses holding whatever
            // it held before.
            if (AutoRoutingSubject == null)
            {
                DisableAutoRouting();

                return;
            }

            SetAutoRoutableAddresses(addresses);
        }

        void SetAutoRoutableAddresses(IEnumerable<Address> addresses)
        {
            // Linq ToArray throws on a null sequence, so callers must pass a sequence. An empty
            // one disables the switch instead of enabling it.
            AutoRoutableAddresses = addresses.ToArray();

            if (AutoRoutableAddresses == null || AutoRoutableAddresses.Length == 0)
            {
                DisableAutoRouting();
                return;
            }

            EnableAutoRouting();
        }

        void ClearAutoRoutableAddresses()
        {
            // Cleared first, so a trigger arriving before the queued disable runs finds no
            // addresses and queues no route.
            AutoRoutableAddresses = null;
            taskQueue.EnqueueTask(DisableAutoRouting);
        }

        #endregion

        #endregion

        #region Callbacks

        /// <summary>
        /// Receives query service notifications and applies them to the owner, which passes itself
        /// in when the connection is configured.
        /// </summary>
        class QueryCallback : ServiceCallback<IAutoRouteQueryService>, IQueryServiceCallback
        {
            readonly AutoRoutingTriggerSwitchAssignerFunction owner;

            public QueryCallback(AutoRoutingTriggerSwitchAssignerFunction function)
            {
                owner = function;
            }

            void IQueryServiceCallback.ProcessMessage(MsgEventArgs message)
            {
                owner.SendMessage(message);
            }

            void IQueryServiceCallback.HandleQueryResults(
                SubjectCollection subjects,
                SubjectAndQueryResults[] results)
            {
                // Pairs each result with the subject at the same index, so subjects must hold at
                // least as many entries as results. Each pass overwrites the owner's subject and
                // addresses, so with three results the third pair is what remains. Even so, each
                // pair with a subject and a non-empty address list queues its own
                // EnableAutoRouting task.
                for (var i = 0; i < results.Count(); ++i)
                {
                    owner.SetAutoRoutingSubject(subjects.Subjects[i],
                                                results[i]
                                                    .QueryResults.GetAddresses());
                }
            }

            void IQueryServiceCallback.HandleRefreshedResults(
                SubjectAndQueryResults[] results)
            {
                // Only the first refreshed result is applied and the current subject is kept. An
                // empty array changes nothing.
                var subjectQueryResults = results.FirstOrDefault();
                if (subjectQueryResults != null)
                {
                    owner.SetAutoRoutableAddresses(subjectQueryResults.QueryResults.GetAddresses());
                }
            }

            void IQueryServiceCallback.HandleRemovedResults(
                SubjectAndQueryResults[] results)
            {
                // The removed results are not inspected: any removal clears all addresses and
                // disables the switch.
                owner.ClearAutoRoutableAddresses();
            }

            /// <summary>
            /// Refreshed subjects are ignored.
            /// </summary>
            void IQueryServiceCallback.HandleRefreshedSubjects(SubjectCollection subjects){}
        }

        /// <summary>
        /// Forwards routing service messages to the owner through SendMessage, as QueryCallback
        /// does.
        /// </summary>
        class RoutingCallback : ServiceCallback<IAutoRoutingService>, IRoutingServiceCallback
        {
            readonly AutoRoutingTriggerSwitchAssignerFunction owner;

            public RoutingCallback(AutoRoutingTriggerSwitchAssignerFunction function)
            {
                owner = function;
            }

            void IRoutingServiceCallback.ProcessMessage(MsgEventArgs message)
            {
                owner.SendMessage(message);
            }
        }

        #endregion
    }
}
