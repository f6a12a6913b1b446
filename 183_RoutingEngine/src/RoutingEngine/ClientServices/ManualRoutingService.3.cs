/*
 * Per-session manual routing service that makes and unmakes routes on a session looked up by
 * identifier, choosing each session's subject mapper from the subject style. Each successful
 * MakeRoutes call remembers its addresses per signal in mostRecentAddresses.
 * MakeRoutesToMostRecentAddresses reads that dictionary back using the signal carried by the
 * session's first mapped domain, then calls MakeRoutes again. The dictionary is an instance field,
 * so every session identifier of one service instance shares it.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ServiceModel;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RemotingFramework;
using PRIRORA.RoutingEngine;
using PRIRORA.Routing.Remote;
using PRIRORA.Routing.Remote.Routing;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace RoutingEngine.ClientServices {
	
	[ServiceBehavior(
        InstanceContextMode = InstanceContextMode.PerSession
		, ConcurrencyMode = ConcurrencyMode.Single
	)]
	internal sealed class ManualRoutingService : RoutingServiceBase, IManualRoutingService {
		private static readonly SeverityTraceSource ServiceTraceSource = new SeverityTraceSource("ManualRoutingService");

        /// <summary>
        /// Keyed by the signal of the first address of each successful route request; a later
        /// success for the same signal overwrites the earlier addresses.
        /// </summary>
        private readonly Dictionary<Signals, Address[]> mostRecentAddresses = new Dictionary<Signals, Address[]>();

        private const FailurePolicy RoutePolicy = FailurePolicy.Separate;

        protected override DialogSiteEditorSerializer CreateSession(SubjectStyle style, int sessionId)
        {
            return new DialogSiteEditorSerializer(this, sessionId, style.CreateSubjectsMapper(this));
        }

        public ManualRoutingService()
            : base("ManualRoutingService", ServiceTraceSource) {

		}

        public bool MakeRoutes(Address[] addresses, bool replace, int operationId, bool makeAffinityRoute, int sessionId) {
            DialogSiteEditorSerializer session;
            if (TryGetSession(sessionId, out session))
            {
                // The replace flag picks ReplaceMode.ExistingForSource or ReplaceMode.None, and
                // the failure policy is always Separate.
                bool success = session.ReplaceAspectAndReplaceBuilder(
                    addresses,
                    new RoutingBehaviour(RoutePolicy, replace ? ReplaceMode.ExistingForSource : ReplaceMode.None, makeAffinityRoute));

                if (success)
                    RememberAddresses(addresses);

                return success;

            }
            return false;

		}

        public bool MakeRoutesToMostRecentAddresses(int operationId, int sessionId) {
            DialogSiteEditorSerializer session;
            if (TryGetSession(sessionId, out session))
            {
                // An uninitialized session reports null and a session with no subjects reports an
                // empty collection; either one ends the call with false.
                if (session.MappedSubjects == null || session.MappedSubjects.Count == 0)
                    return false;

				// Only the first mapped subject decides which signal's remembered addresses are
				// reused.
				Subject subject = session.MappedSubjects.CloneSubjects()[0];
                Domain domain = SubjectToDomainConverter.Instance.GetDomain(subject);

                if (domain == null)
                    return false;

				ICarriesSignals carriesSignals;
				// A domain that carries no signal, or a signal with nothing remembered yet, falls
				// through to false.
				if ((carriesSignals = domain as ICarriesSignals) != null) {
					Signals domainSignal = carriesSignals.CarriedSignals;

					Address[] addr;
					if(mostRecentAddresses.TryGetValue(domainSignal, out addr)) {
						// Reuses the remembered addresses with no replacement and no affinity
						// route; on success they are stored again under the same signal.
						return MakeRoutes(addr, false, operationId, false, sessionId);
					}
				}

            }
            return false;

        }

        public void UnmakeAllSubjectRoutes(int sessionId) {
            DialogSiteEditorSerializer session;
            if (TryGetSession(sessionId, out session))
            {
                session.ExitDeviceAndReplaceBuilder();
            }
        }
        /// <summary>
        /// Unmakes the subject routes that are specified in the <paramref name="addresses"/> argument.
        /// </summary>
        /// <param name="addresses">The addresses whose subject routes are unmade.</param>
        /// <param name="unmakeAffinityRoutes">Whether affinity routes are unmade too.</param>
        /// <param name="sessionId">The identifier of the session.</param>
        public void UnmakeSubjectRoutes(Address[] addresses, bool unmakeAffinityRoutes, int sessionId) {
            DialogSiteEditorSerializer session;
            if (TryGetSession(sessionId, out session))
            {
                session.AllocateToolboxAndReplaceBuilder(addresses, unmakeAffinityRoutes);
            }
        }

        public void UnmakeRoutes(Address[] addresses, int sessionId) {
            DialogSiteEditorSerializer session;
            if (TryGetSession(sessionId, out session))
            {
                session.EnableDialogAndReplaceBuilder(addresses);
            }
        }

        private void RememberAddresses(Address[] addresses)
        {
            // An empty request has no first address to take a signal from, so nothing is
            // remembered.
            if (addresses.Length == 0)
            {
                return;
            }

            var signal = addresses[0].SignalOfAddress();

            // Addresses whose signal is None are not remembered, so they can never be replayed.
            if (signal != Signals.None)
            {
                mostRecentAddresses[signal] = addresses;
            }
        }
        [Export(typeof(IDescribesService))]
		private class Descriptor : ServiceDescriptor<ManualRoutingService, IManualRoutingService> {
			
		}
	}
}
