using System;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RemotingFramework;
using PRIRORA.Routing.Remote;
using PRIRORA.Routing.Remote.Routing;
using PRIRORA.RoutingEngine.ClientServices.Subjects;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace RoutingEngine.ClientServices {
    internal abstract class RoutingServiceBase :
        SessionServiceBase<DialogSiteEditorSerializer, IRoutingServiceCallback>,
        IRoutingService {

        /// <summary>Initializes a new instance of the <see cref="RoutingServiceBase" /> class.</summary>
        /// <param name="serviceName">The name for the service.</param>
        /// <param name="traceSource">Object that provides a <see cref="SeverityTraceSource"/> instance for diagnostics/logging.</param>
        protected RoutingServiceBase(String serviceName, SeverityTraceSource traceSource)
            : base(serviceName, traceSource) {

        }

        public override void SendMessage(PRIRORA.NetworkTypes.MsgEventArgs message)
        {
            // Messages go out through the client callback channel rather than as return values.
            MakeAnnouncement(callback => callback.ProcessMessage(message));
        }

    }
}
