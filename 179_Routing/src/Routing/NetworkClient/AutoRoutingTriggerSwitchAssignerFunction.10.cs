/*
 * Drives auto-routing for one switch. Subjects given to ProcessInputSubjects start a query session
 * and then a routing session. Query callbacks then store the current subject and its routable
 * addresses, which are the state shared with the trigger and the legend code. With both set, a
 * legend request marks the switch valid. Otherwise it is marked invalid with the no-auto-route
 * legends. Pressing the trigger sends the stored addresses to the routing service, and no request
 * is sent until ConnectToServices has succeeded.
 */
using PRIRORA.RemotingFramework;
using PRIRORA.AssignerLib;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.Routing.Remote;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.Routing.Remote.Routing;
using PRIRORA.Severity;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.UtilsLib;
using ProjectCollectionRegistryTree = PRIRORA.RemotingFramework.ProjectCollectionRegistryTree;

namespace Routing.NetworkClient
{
    // This function starts auto-routing sessions for the subjects it is given and,
    // when triggered, makes an auto-route to the addresses found for the subject.
    internal sealed class AutoRoutingTriggerSwitchAssignerFunction : TriggerSwitchAssignerFunction
    {
        private static readonly SeverityTraceSource traceSource =
            new SeverityTraceSource("ViewModel.Routing.AutoRoutingTriggerSwitchAssignerFunction", true);

        private const string ShortLegend = "AuRt";

        private const string LongLegend = "Auto-route";

        /// <summary>
        /// Shown with validity false when there are no subjects, a session does not start, or no
        /// addresses remain.
        /// </summary>
        private static readonly string[] NoAutoRouteLegends = { "None", "No auto-route" };

        private DomainAttributeStubLoader<IAutoRouteQueryService> queryService;
        private DomainAttributeStubLoader<IAutoRoutingService> routingService;
        private readonly ReferenceConverterStubLoader worker;
        /// <summary>
        /// Set only after both service loaders are created without an exception; while false,
        /// TriggerInput and ProcessInputSubjects return without handing anything to the worker.
        /// </summary>
        private bool connected;

        public AutoRoutingTriggerSwitchAssignerFunction(string name)
            : base(name, AssignerRegularity.Variable, 0, 0, LedStatus.Off, LedStatus.Yellow, null)
        {
            IncludeRoutingSubjectNameInLegend = true;

            // The worker name includes the function's Id, so an Id of 7 gives AutoRouting(7).
            worker = new ReferenceConverterStubLoader(
                "AutoRouting(" + Id + ")",
                traceSource);

            // ConnectToServices is handed to the worker instead of being called here, and
            // connected stays false until it completes without an exception.
            worker.UnregisterEditor(ConnectToServices);
        }

        private static bool HasSubjects(SubjectCollection subjects)
        {
            // A null collection and an empty Subjects array both count as no subjects.
            return subjects != null && subjects.Subjects.Length > 0;
        }

        private void ConnectToServices()
        {
            // Each DetachBookmark call gets a callback object holding this function, which is how
            // results and messages reach it. An exception from either call is traced and leaves
            // connected false.
            try
            {
                queryService =
                    ProjectCollectionRegistryTree.DetachBookmark<IAutoRouteQueryService, IQueryServiceCallback, QueryServiceCallback>(
                        new QueryServiceCallback(this));

                routingService =
                    ProjectCollectionRegistryTree.DetachBookmark<IAutoRoutingService, IRoutingServiceCallback, RoutingServiceCallback>(
                        new RoutingServiceCallback(this));

                connected = true;
            }
            catch (Exception ex)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "ConnectToServices: {0}", ex);
            }
        }

        private Subject autoRoutingSubject;
        private Address[] autoRoutableAddresses;
        private bool includeRoutingSubjectNameInLegend;
        private Subject AutoRoutingSubject
        {
            get { return autoRoutingSubject; }
            set { autoRoutingSubject = value; }
        }

        private Address[] AutoRoutableAddresses
        {
            get { return autoRoutableAddresses; }
            set { autoRoutableAddresses = value; }
        }

        public bool IncludeRoutingSubjectNameInLegend
        {
            get { return includeRoutingSubjectNameInLegend; }
            set { includeRoutingSubjectNameInLegend = value; }
        }

        protected override void TriggerInput()
        {
            if (!connected)
                return;

            // The request captures the current array reference, so a later ClearAddresses, which
            // assigns null to the field, does not change what this request sends.
            var request = new MakeAutoRouteRequest
            {
                addresses = AutoRoutableAddresses,
                owner = this
            };

            // AutoRoutableAddresses is null before the first results and after ClearAddresses, so
            // a press then sends nothing.
            if (request.addresses != null)
                worker.UnregisterEditor(request.Run);
        }

        public void ProcessInputSubjects(SubjectCollection subjects)
        {
            var request = new StartSessionRequest
            {
                subjects = subjects,
                owner = this
            };

            // The request is built before this check; when not connected it is discarded and no
            // session starts for these subjects.
            if (!connected)
                return;

            worker.UnregisterEditor(request.Run);
        }

        private void ShowAutoRouteLegend()
        {
            var request = new LegendRequest
            {
                owner = this,
                subject = AutoRoutingSubject
            };

            // Without a stored subject there is no name to look up, so no legend request is sent.
            if (request.subject == null)
                return;

            worker.UnregisterEditor(request.Run);
        }

        /// <summary>
        /// Called through the worker from ClearAddresses, and directly from StartSessionRequest
        /// when there are no subjects or a session does not start.
        /// </summary>
        private void ShowNoAutoRoute()
        {
            SetValidity(false);
            ReplaceLegends(NoAutoRouteLegends);
        }

        private void HandleSubjectResults(Subject subject, IEnumerable<Address> addresses)
        {
            // Stored before the null check, so after a null subject a later refresh still stores
            // addresses, but ShowAutoRouteLegend sends no legend request.
            AutoRoutingSubject = subject;
            // A null subject in the results means no auto-route, and the old addresses are dropped.
            if (AutoRoutingSubject == null)
            {
                ClearAddresses();
                return;
            }

            UpdateAddresses(addresses);
        }

        private void UpdateAddresses(IEnumerable<Address> addresses)
        {
            // An empty sequence gives a zero-length array, which is handled like null: the
            // addresses are cleared and the no-auto-route legends shown.
            AutoRoutableAddresses = addresses.ToArray();
            if (AutoRoutableAddresses == null || AutoRoutableAddresses.Length == 0)
            {
                ClearAddresses();
                return;
            }

            ShowAutoRouteLegend();
        }

        private void ClearAddresses()
        {
            AutoRoutableAddresses = null;
            worker.UnregisterEditor(ShowNoAutoRoute);
        }

        // Callback for IAutoRouteQueryService.
        private class QueryServiceCallback : DriveSettingsRegistryTree<IAutoRouteQueryService>, IQueryServiceCallback
        {
            private readonly AutoRoutingTriggerSwitchAssignerFunction owner;

            public QueryServiceCallback(AutoRoutingTriggerSwitchAssignerFunction owner)
            {
                this.owner = owner;
            }

            void IQueryServiceCallback.ProcessMessage(MsgEventArgs message)
            {
                owner.SendMessage(message);
            }

            void IQueryServiceCallback.HandleQueryResults(SubjectCollection subjects, SubjectAndQueryResults[] results)
            {
                // Results are paired with subjects by index, so subjects.Subjects needs at least
                // as many entries as results; each pair overwrites the stored subject and
                // addresses, leaving only the last pair's values.
                for (int i = 0; i < results.Count(); i++)
                    owner.HandleSubjectResults(subjects.Subjects[i], results[i].QueryResults.GetAddresses());
            }

            void IQueryServiceCallback.HandleRefreshedResults(SubjectAndQueryResults[] results)
            {
                // Only the first refreshed result is used, and it changes the addresses without
                // changing the stored subject; an empty array changes nothing.
                var queryResultsForSubject = results.FirstOrDefault();
                if (queryResultsForSubject != null)
                    owner.UpdateAddresses(queryResultsForSubject.QueryResults.GetAddresses());
            }

            void IQueryServiceCallback.HandleRemovedResults(SubjectAndQueryResults[] results)
            {
                // The removed results are not inspected; any removal clears the stored addresses.
                owner.ClearAddresses();
            }
        }

        // Callback for IAutoRoutingService.
        private class RoutingServiceCallback : DriveSettingsRegistryTree<IAutoRoutingService>, IRoutingServiceCallback
        {
            private readonly AutoRoutingTriggerSwitchAssignerFunction owner;

            public RoutingServiceCallback(AutoRoutingTriggerSwitchAssignerFunction owner)
            {
                this.owner = owner;
            }

            void IRoutingServiceCallback.ProcessMessage(MsgEventArgs message)
            {
                owner.SendMessage(message);
            }
        }

        private sealed class MakeAutoRouteRequest
        {
            public Address[] addresses;
            public AutoRoutingTriggerSwitchAssignerFunction owner;

            public void Run()
            {
                owner.routingService.ConnectWindow(MakeAutoRoute);
            }

            public void MakeAutoRoute(IAutoRoutingService service)
            {
                // ToArray hands the service a new array instead of the one held in the request.
                service.MakeAutoRoute(this.addresses.ToArray());
            }
        }

        private sealed class StartSessionRequest
        {
            public AutoRoutingTriggerSwitchAssignerFunction owner;
            public SubjectCollection subjects;

            public void Run()
            {
                // With no subjects neither service is called and the no-auto-route legends are
                // shown at once.
                if (!HasSubjects(subjects))
                {
                    owner.ShowNoAutoRoute();
                    return;
                }

                try
                {
                    // The routing session starts only when this ConnectWindow call returns true;
                    // StartQuerySession returns false after showing the no-auto-route legends.
                    if (!owner.queryService.ConnectWindow(StartQuerySession))
                        return;

                    owner.routingService.ConnectWindow(StartRoutingSession);
                }
                catch (Exception ex)
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "ProcessInputSubjects: {0}", ex.Message);
                }
            }

            public bool StartQuerySession(IAutoRouteQueryService service)
            {
                if (!service.StartSession(subjects))
                {
                    this.owner.ShowNoAutoRoute();
                    return false;
                }

                return true;
            }

            public void StartRoutingSession(IAutoRoutingService service)
            {
                // A routing session that does not start shows the no-auto-route legends even
                // though the query session already started.
                if (!service.StartSession(subjects))
                    this.owner.ShowNoAutoRoute();
            }
        }

        private sealed class LegendRequest
        {
            public Subject subject;
            public AutoRoutingTriggerSwitchAssignerFunction owner;

            public void Run()
            {
                owner.queryService.ConnectWindow(UpdateLegend);
            }

            public bool UpdateLegend(IAutoRouteQueryService service)
            {
                string subjectName = service.GetSubjectName(this.subject);
                // A null name is traced and returns false, leaving validity and legends unchanged.
                if (subjectName == null)
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "Session has started, but auto-routing function could not be enabled.");
                    return false;
                }

                // For a subject named Desk 1 with the flag set, the legends become AuRt and
                // Auto-route Desk 1; with it cleared, AuRt and Auto-route.
                string legend = owner.IncludeRoutingSubjectNameInLegend
                                       ? string.Format("{0} {1}", LongLegend, subjectName)
                                       : LongLegend;

                owner.SetValidity(true);
                owner.ReplaceLegends(new[] { ShortLegend, legend });

                return true;
            }
        }
    }
}
