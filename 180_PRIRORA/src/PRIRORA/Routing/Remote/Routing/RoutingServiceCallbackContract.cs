/*
 * Abstract base for routing-service callbacks whose only method, ProcessMessage, does nothing, so
 * each delivered message is ignored.
 */
using PRIRORA.NetworkTypes;
namespace PRIRORA.Routing.Remote.Routing
{
    internal abstract class RoutingServiceCallbackContract : IRoutingServiceCallback
    {
        protected RoutingServiceCallbackContract()
        {
        }
        public void ProcessMessage(MsgEventArgs message)
        {
        }
    }
}
