/*
 * Exposes manual routing between IOs as a per-session WCF service. Each public call looks up the
 * caller's RoutingSession by id, hands the work to it, logs any exception, and clears the thread's
 * debug name in a finally block. MakeRoutes turns the replace flag into a RoutingBehaviour and, on
 * success, remembers the addresses under the signal kind of the first address.
 * MakeRoutesToMostRecentAddresses reads that memory through the signals carried by the first
 * selected subject's domain and routes to those addresses again. Failures surface as a false
 * return or, for the void calls, only as trace events and the session's own error messages.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.ServiceModel;

using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.RemotingFramework;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.ClientServices.Routing;
using PRIRORA.Routing.Remote;
using PRIRORA.Routing.Remote.Routing;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RoutingEngine.ClientServices.Subjects;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace RoutingEngine.ClientServices
{
    /// <summary>
    /// Service which exposes all the support routing actions for routing between ios. 
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, ConcurrencyMode = ConcurrencyMode.Single)]
    internal sealed class ManualRoutingService : RoutingServiceBase, IManualRoutingService
    {
        /// <summary>
        /// Holds the last successfully routed address set for each signal kind; a later success for
        /// the same signal replaces the earlier array. WCF PerSession mode gives each client
        /// session its own service instance, so this memory belongs to one client, and Single
        /// concurrency stops calls on one instance from overlapping.
        /// </summary>
        private readonly Dictionary<Signals, Address[]> mostRecentAddresses;

        private const string remoteServiceName = "ManualRoutingService";
        /// <summary>
        /// Failure policy passed unchanged into every RoutingBehaviour this service builds.
        /// </summary>
        private const FailurePolicy defaultFailurePolicy = FailurePolicy.Abort;
        private const bool allowRoutesToRestrictedDestinations = false;

        /// <summary>
        /// Instantiates a new instance of the <see cref="ManualRoutingService"/> class.
        /// </summary>
        public ManualRoutingService()
            : base(remoteServiceName, traceSource)
        {
            mostRecentAddresses = new Dictionary<Signals, Address[]>();
        }

        /// <summary>
        /// Static, so it is shared by all instances and is already initialized when the constructor
        /// hands it to the base class.
        /// </summary>
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource(remoteServiceName);

        protected override RoutingSession CreateSession(SubjectStyle subjectStyle, int sessionId)
        {
            // Each new session gets a mapper built from the requested subject style, with this
            // service passed in as the session's context.
            return new RoutingSession(this, sessionId, subjectStyle.CreateMapper(this));
        }

        #region IRoutingService interface

        public bool MakeRoutes(Address[] addresses, bool replace, int sessionId)
        {
            try
            {
                // Names the thread for debugging while the call runs; the finally block clears the
                // name on a normal return, an early return or an exception.
                ThreadManager.AddAndSetDebugName("ManualRoutingService.MakeRoutes");

                if (TryGetCurrentSession(sessionId, out RoutingSession context))
                {
                    // A replace value of true maps to ReplaceMode.All and false maps to
                    // ReplaceMode.None. The failure policy and the restricted-destination flag are
                    // the same for every call.
                    var routingBehaviour = new RoutingBehaviour(defaultFailurePolicy, replace ? ReplaceMode.All : ReplaceMode.None, allowRoutesToRestrictedDestinations);
                    bool success = context.MakeRoutes(addresses, routingBehaviour);
                    if (success)
                    {
                        // Only successful requests are remembered, so a failed attempt never
                        // changes what MakeRoutesToMostRecentAddresses will replay.
                        RememberAddresses(addresses);
                    }
                    return success;
                }

            }
            catch (Exception ex)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, $"MakeRoutes: Encountered exception: {ex}");
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
            // Reached when no session matches sessionId, or after an exception has been logged.
            return false;
        }

        /// <summary>
        /// Method to make routes to the most recently used set of addresses.
        /// </summary>
        /// <param name="sessionId">The client session.</param>
        /// <returns>Indicates whether the operation was successfull or not.</returns>
        public bool MakeRoutesToMostRecentAddresses(int sessionId)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("ManualRoutingService.MakeRoutesToMostRecentAddresses");

                if (TryGetCurrentSession(sessionId, out RoutingSession context))
                {
                    // Only the first mapped subject counts. Its domain's signal chooses which
                    // remembered set is replayed: if that domain carries signal S and S was last
                    // routed to [A, B], routes are made to [A, B].
                    if (context.MappedSubjects == null || context.MappedSubjects.Count == 0)
                    {
                        // No subjects selected.
                        return false;
                    }

                    var subject = context.MappedSubjects.Subjects[0];
                    var domain = ConvertSubjectToDomain(subject);
                    if (domain == null)
                    {
                        return false;
                    }

                    // A domain that carries no signals, or a signal with nothing remembered yet,
                    // falls through to return false.
                    if (domain is ICarriesSignals carriesSignals)
                    {
                        var signal = carriesSignals.CarriedSignals;
                        if (mostRecentAddresses.TryGetValue(signal, out Address[] addresses))
                        {
                            // Replace is false here, so existing routes are kept. Going back
                            // through MakeRoutes repeats the session lookup and, on success,
                            // stores the same addresses again.
                            return MakeRoutes(addresses, false, sessionId);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, $"MakeRoutesToMostRecentAddresses: Encountered exception: {ex}");
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
            return false;
        }

        /// <summary>
        /// The void operations give the caller no result; their failures show only as trace events
        /// and the session's error messages.
        /// </summary>
        public void UnmakeAllSubjectRoutes(int sessionId)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("ManualRoutingService.UnmakeAllSubjectRoutes");

                if (TryGetCurrentSession(sessionId, out RoutingSession context))
                {
                    context.UnmakeAllSubjectRoutes();
                }
            }
            catch (Exception ex)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, $"UnmakeAllSubjectRoutes: Encountered exception: {ex}");
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        public void UnmakeSubjectRoutes(Address[] addresses, int sessionId)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("ManualRoutingService.UnmakeSubjectRoutes");

                if (TryGetCurrentSession(sessionId, out RoutingSession context))
                {
                    context.UnmakeSubjectRoutes(addresses);
                }
            }
            catch (Exception ex)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, $"UnmakeSubjectRoutes: Encountered exception: {ex}");
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        public void UnmakeRoutes(Address[] addresses, int sessionId)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("ManualRoutingService.UnmakeRoutes");

                if (TryGetCurrentSession(sessionId, out RoutingSession context))
                {
                    context.UnmakeRoutes(addresses);
                }
            }
            catch (Exception ex)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, $"UnmakeRoutes: Encountered exception: {ex}");
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        #endregion

        #region Private Methods

        private void RememberAddresses(Address[] addresses)
        {
            // An empty array has no first address to take a signal from, so nothing is stored.
            if (addresses.Length == 0)
            {
                return;
            }

            // The whole set is keyed by the first address's signal alone. For example, [A, B]
            // where A has signal S is stored under S, whatever B's signal is.
            var signals = addresses[0].SignalOfAddress();
            // A set whose first address has no signal is not remembered, and any earlier entry
            // stays as it was.
            if (signals != Signals.None)
            {
                mostRecentAddresses[signals] = addresses;
            }
        }

        #endregion

        /// <summary>
        /// Exported through MEF under the IDescribesService contract, so a composition container
        /// can discover this service and its IManualRoutingService interface.
        /// </summary>
        [Export(typeof(IDescribesService))]
        private class ManualRoutingServiceDescriptor : ServiceDescriptor<ManualRoutingService, IManualRoutingService>
        {
        }
    }
}
