/*
 * Drives an auto-route trigger switch from a remote query service and a remote routing service.
 * The constructor queues the service connection on a private work queue, and until that succeeds
 * TriggerInput and LoadFunction do nothing. LoadFunction starts a session on both services for the
 * given subjects. The query service then reports results through QueryServiceCallback, which
 * stores the chosen subject and its addresses and enables or disables the switch. Triggering sends
 * the stored addresses to the routing service; enabling sets validity true with the auto-route
 * legends, disabling sets validity false with the "None" legends.
 */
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

namespace Routing.NetworkClient
{
    internal sealed class ClientLayoutEditorSerializer : TriggerSwitchAssignerFunction
    {
        private const string ShortLegend = "AuRt";
        private const string LongLegend  = "Auto-route";
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("ViewModel.Routing.AutoRoutingTriggerSwitchAssignerFunction");

        private IAccessesService<IAutoRouteQueryService> queryService;
        private IAccessesService<IAutoRoutingService>    routingService;

        /// <summary>
        /// Service work goes through this queue: the connection, session starts, subject-name
        /// lookups, auto-route requests and the disable queued by ClearAddresses.
        /// </summary>
        private readonly PcQueue queue;
        /// <summary>
        /// Set only after both service connections are configured; if either throws it stays false,
        /// and TriggerInput and LoadFunction return at once, since ConnectToServices is queued only
        /// by the constructor.
        /// </summary>
        private          bool    connected;

        /// <summary>
        /// Subject last chosen from query results; EnableAutoRouting looks up its name for the long
        /// legend.
        /// </summary>
        private Subject  autoRoutingSubject;
        /// <summary>
        /// Addresses sent on trigger; null after results are removed, which makes TriggerInput send
        /// nothing.
        /// </summary>
        private Address[] autoRoutableAddresses;

        private bool includeRoutingSubjectNameInLegend;
        /// <summary>
        /// Short and long legend shown while the switch is disabled.
        /// </summary>
        private static readonly string[] NoAutoRouteLegends = {"None", "No auto-route"};

        public ClientLayoutEditorSerializer(string parentUri) : base(parentUri, 
            AssignerRegularity.ManyToMany, 0, 0, LedStatus.Off, LedStatus.Green, default(LedStatus?))
        {
            this.IncludeRoutingSubjectNameInLegend = true;

            this.queue = new PcQueue($"AutoRouting({this.Id})", traceSource, ThreadPriority.Normal);
            // Connecting is queued rather than done here, so the constructor does not wait on the
            // remote services; calls made before it finishes see connected as false.
            this.queue.EnqueueTask(this.ConnectToServices);
        }

        private static bool HasSubjects(SubjectCollection subjects)
        {
            return subjects != null  
                && subjects.Count > 0;
        }

        private void ConnectToServices()
        {
            try
            {
                // Each service gets its own callback object bound to this instance, and both
                // forward their ProcessMessage calls to SendMessage.
                this.queryService   = ServiceConnector.ConfigureConnectionToRemoteService<IAutoRouteQueryService, IQueryServiceCallback, QueryServiceCallback>(new QueryServiceCallback(this));
                this.routingService = ServiceConnector.ConfigureConnectionToRemoteService<IAutoRoutingService, IRoutingServiceCallback, RoutingServiceCallback>(new RoutingServiceCallback(this));

                this.connected = true;
            }
            catch (Exception ex)
            {
                // The full exception is traced here, not just its message as in LoadFunction.
                traceSource.TraceEvent(TraceEventType.Error, 0, "ConnectToServices: {0}", ex);
            }
        }

        private class  QueryServiceCallback : ServiceCallback<IAutoRouteQueryService>, IQueryServiceCallback
        {
            private readonly ClientLayoutEditorSerializer owner;

            public QueryServiceCallback(ClientLayoutEditorSerializer owner)
            {
                this.owner = owner;
            }

            void IQueryServiceCallback.ProcessMessage(MsgEventArgs message)
            {
                this.owner.SendMessage(message);
            }

            void IQueryServiceCallback.HandleQueryResults(SubjectCollection subjects, SubjectAndQueryResults[] results, int requestId)
            {
                // Each result is paired with the subject at the same index, so subjects must hold
                // at least results.Length entries; each pass overwrites the stored subject and
                // addresses, so the last result decides the final state.
                for (int index = 0; index < results.Length; index++)
                {
                    this.owner.HandleSubjectResults(subjects.CloneSubjects()[index], results[index].QueryResults.GetAddresses());
                }
            }

            void IQueryServiceCallback.HandleRefreshedResults(SubjectAndQueryResults[] results, int requestId)
            {
                // Only the first result is used; an empty array leaves the stored addresses and
                // legends unchanged.
                SubjectAndQueryResults first = results.FirstOrDefault();

                if (first != null)
                {
                    this.owner.UpdateAddresses(first.QueryResults.GetAddresses());
                }
            }

            void IQueryServiceCallback.HandleRemovedResults(SubjectAndQueryResults[] results, int requestId)
            {
                // Removal clears the addresses whatever the results array holds.
                this.owner.ClearAddresses();
            }

            void IQueryServiceCallback.HandleRefreshedSubjects(SubjectCollection subjects, int requestId)
            {
            }

            void IQueryServiceCallback.HandleIsSessionBusyChanged(bool isBusy, int requestId)
            {
            }
        }

        private class RoutingServiceCallback : ServiceCallback<IAutoRoutingService>, IRoutingServiceCallback
        {
            private readonly ClientLayoutEditorSerializer owner;

            public RoutingServiceCallback(ClientLayoutEditorSerializer owner)
            {
                this.owner = owner;
            }

            void IRoutingServiceCallback.ProcessMessage(MsgEventArgs message)
            {
                this.owner.SendMessage(message);
            }
        }

        private Subject AutoRoutingSubject
        {
            get { return this.autoRoutingSubject; }
            set { this.autoRoutingSubject = value; }
        }

        private Address[] AutoRoutableAddresses
        {
            get { return this.autoRoutableAddresses; }
            set { this.autoRoutableAddresses = value; }
        }

        public bool IncludeRoutingSubjectNameInLegend
        {
            get { return this.includeRoutingSubjectNameInLegend; }
            set { this.includeRoutingSubjectNameInLegend = value; }
        }

        protected override void TriggerInput()
        {
            if (!this.connected)
            {
                return;
            }

            // Copied to a local so the queued task sends the addresses present at trigger time,
            // even if ClearAddresses sets the field to null before the task runs.
            Address[] addresses = this.AutoRoutableAddresses;

            if (addresses != null)
            {
                this.queue.EnqueueTask(() =>
                {
                    this.routingService.AccessService(service => { service.MakeAutoRoute(addresses.ToArray(), int.MinValue); });
                });
            }
        }

        /// <summary>
        /// Starts a query session and then a routing session for the given subjects inside one
        /// queued task. A null or empty collection, or a query session that fails to start,
        /// disables the switch and skips the routing session; a failed routing session also
        /// disables it. Exceptions are traced by message only and leave the switch state as it was.
        /// </summary>
        public void LoadFunction(SubjectCollection parentUri)
        {
            if (!this.connected)
            {
                return;
            }

            this.queue.EnqueueTask(() =>
            {
                if (!HasSubjects(parentUri))
                {
                    this.DisableAutoRouting();
                    return;
                }

                try
                {
                    // The lambda's bool decides whether to go on to the routing session; false has
                    // already disabled the switch.
                    if (!this.queryService.AccessService(service =>
                        {
                            if (!service.StartSession(parentUri, int.MinValue))
                            {
                                this.DisableAutoRouting();
                                return false;
                            }

                            return true;
                        }))
                    {
                        return;
                    }

                    this.routingService.AccessService(service =>
                    {
                        if (!service.StartSession(parentUri, int.MinValue))
                        {
                            this.DisableAutoRouting();
                        }
                    });
                }
                catch (Exception ex)
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "ProcessInputSubjects: {0}", ex.Message);
                }
            });
        }

        /// <summary>
        /// If no subject is stored nothing happens; otherwise the name lookup runs on the queue,
        /// and a null name is traced while validity and legends stay as they were.
        /// </summary>
        private void EnableAutoRouting()
        {
            Subject subject = this.AutoRoutingSubject;
            if (subject == null)
            {
                return;
            }

            this.queue.EnqueueTask(() =>
            {
                this.queryService.AccessService(service =>
                {
                    string subjectName = service.GetSubjectName(subject);

                    if (subjectName == null)
                    {
                        traceSource.TraceEvent(TraceEventType.Error, 0, "Session has started, but auto-routing function could not be enabled.");
                        return false;
                    }

                    AutoRoutingLegendCompactor compactor = new AutoRoutingLegendCompactor(subjectName);
                    // With the name included, the long legend is "Auto-route", a space and the
                    // compactor's string form, so a compactor yielding "X" gives "Auto-route X".
                    string legend = this.IncludeRoutingSubjectNameInLegend ? $"{LongLegend} {compactor}" : LongLegend;

                    this.SetValidity(true);
                    // The short legend is always "AuRt"; only the long legend varies.
                    this.ReplaceLegends(new[] {ShortLegend, legend}, true);
                    return true;
                });
            });
        }

        private void DisableAutoRouting()
        {
            // Runs on the calling thread: LoadFunction's task and ClearAddresses call it on the
            // queue, while HandleSubjectResults and UpdateAddresses call it straight from the
            // service callbacks.
            this.SetValidity(false);
            this.ReplaceLegends(NoAutoRouteLegends, true);
        }
        
        private void HandleSubjectResults(Subject subject, IEnumerable<Address> addresses)
        {
            // Stored before the null check, so a null subject also clears the one
            // EnableAutoRouting would use, while the previous addresses stay in place.
            this.AutoRoutingSubject = subject;
            if (this.AutoRoutingSubject == null)
            {
                this.DisableAutoRouting();
                return;
            }

            this.UpdateAddresses(addresses);
        }

        private void UpdateAddresses(IEnumerable<Address> addresses)
        {
            // An empty sequence disables the switch; any other enables it, provided
            // EnableAutoRouting finds a stored subject and its name.
            this.AutoRoutableAddresses = addresses.ToArray();
            if (this.AutoRoutableAddresses == null || this.AutoRoutableAddresses.Length == 0)
            {
                this.DisableAutoRouting();
                return;
            }

            this.EnableAutoRouting();
        }

        private void ClearAddresses()
        {
            // Cleared at once so a trigger after this call sends nothing, while the disable itself
            // is queued behind any pending work.
            this.AutoRoutableAddresses = null;
            this.queue.EnqueueTask(this.DisableAutoRouting);
        }
    }
}
