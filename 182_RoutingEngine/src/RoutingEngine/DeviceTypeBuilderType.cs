/*
 * Reacts to domains being deregistered on the network manager by rebuilding the routing image and
 * releasing per-host routing state. MEF creates one shared instance. Its constructor stores the
 * imported routing context and subscribes to the DomainToBeDeregistered event, so the handler runs
 * for every such event after construction. The handler acts only when redirection leaves the
 * deregistered address unchanged. It then rebuilds the image for that address and, for host
 * addresses, drops the streaming node and the client command entry for that host.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;
using PRIRORA.UtilsLib.Composition;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// Cleans up routing state when domains are deregistered.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IServerBootstrapComponent))]
    internal sealed class DeviceTypeBuilderType : IServerBootstrapComponent
    {    
        /// <summary>
        /// Stores the routing context reference.
        /// </summary>
        private readonly IRoutingContext routingContext;

        /// <summary>
        /// Initializes a new instance of the type.
        /// </summary>
        [ImportingConstructor]
        private DeviceTypeBuilderType([Import] IRoutingContext routingAssigner)
        {
            this.routingContext = routingAssigner;

            // register updates to DomainToBeDeregistered
            this.routingContext.NetManager.Domains.DomainToBeDeregistered += this.OnDomainToBeDeregistered;
        }


        /// <summary>
        /// Logging
        /// </summary>
        private static readonly SeverityTraceSource log = Router.Trace;

        /// <summary>
        /// ClearStreamingNode
        /// </summary>
        /// <param name="hostId"></param>
        private void ClearStreamingNode(HostID hostId)
        {
            // Each removal is logged at Verbose only when the manager returns true, so a host with
            // no streaming node or no client entry produces no trace for that step.
            if (this.routingContext.StreamManager.DeregisterStreamingNode(hostId))
            {
                log.TraceEvent(TraceEventType.Verbose, 0, "Deregistered streaming node for {0}", hostId);
            }

            if (this.routingContext.ClientManager.Registry.ClearCommand(hostId))
            {
                log.TraceEvent(TraceEventType.Verbose, 0, "Deregistered routing client for {0}", hostId);
            }
        }

        /// <summary>
        /// A domain is to be deregistered.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="eventArgs">RegistrationEventArgs</param>
        private void OnDomainToBeDeregistered(object sender, RegistrationEventArgs<Address> eventArgs)
        {
            log.TraceEvent(TraceEventType.Start, 0, "DomainToBeDeregistered '{0}'.", eventArgs);

            try
            {
                var deregAddress = eventArgs.Item;
                var redirectAddress = this.routingContext.NetManager.Domains.Redirector.GetRedirectedDomain(deregAddress).Address;

                // When redirection maps the deregistered address to a different one, the handler
                // returns without rebuilding or clearing anything, and the finally block still
                // logs Stop.
                if (redirectAddress != deregAddress)
                {
                    return;
                }

                this.routingContext.RoutingServer.BuildImage(redirectAddress, "Domains_DomainToBeDeregistered");

                if (deregAddress.IsHostID)
                {
                    ClearStreamingNode(deregAddress.HostID);
                }
            }
            finally
            {
                // This runs on every exit, including the early return and any exception, so each
                // Start trace is paired with a Stop trace.
                log.TraceEvent(TraceEventType.Stop, 0, "DomainToBeDeregistered '{0}'.", eventArgs);
            }
        }
    }
}
