/*
 * Per-session service whose sessions always map subjects with AutoRoutingSubjectsToDomainsMapper,
 * whatever subject style the client starts the session with. MakeAutoRoute finds the session for
 * the given identifier and hands it the addresses with a null behaviour argument, where the manual
 * service passes an explicit RoutingBehaviour.
 */
using System.ComponentModel.Composition;
using System.ServiceModel;
using PRIRORA.SolraLor;
using PRIRORA.RemotingFramework;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.ClientServices.Subjects;
using PRIRORA.Routing.Remote;
using PRIRORA.Routing.Remote.Routing;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace RoutingEngine.ClientServices {
	
	[ServiceBehavior(
        InstanceContextMode = InstanceContextMode.PerSession
		, ConcurrencyMode = ConcurrencyMode.Single
	)]
	internal sealed class AutoRoutingService : RoutingServiceBase, IAutoRoutingService {
		private static readonly SeverityTraceSource ServiceTraceSource = new SeverityTraceSource("AutoRoutingService");

        protected override DialogSiteEditorSerializer CreateSession(SubjectStyle style, int sessionId)
        {
            return new DialogSiteEditorSerializer(this, sessionId, new AutoRoutingSubjectsToDomainsMapper(this));
        }


        public AutoRoutingService()
            : base("AutoRoutingService", ServiceTraceSource) {

		}

        public void MakeAutoRoute(Address[] addresses, int sessionId)
        {
            DialogSiteEditorSerializer session;
            // An unknown session identifier makes the call do nothing, and nothing is reported
            // back to the caller.
            if (TryGetSession(sessionId, out session))
            {
                session.ReplaceAspectAndReplaceBuilder(addresses, null);
            }
        }
        /// <summary>
        /// Exported to MEF as an IDescribesService that pairs this service class with its contract
        /// interface.
        /// </summary>
        [Export(typeof(IDescribesService))]
		private class Descriptor : ServiceDescriptor<AutoRoutingService, IAutoRoutingService> {
			
		}
	}
}
