/*
 * The callback object registered in Load for the service's callback contract. ProcessMessage
 * accepts each message and does nothing with it.
 */
namespace Routing.ViewModels
{
    using PRIRORA.RemotingFramework;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Routing.Remote.Routing;

    partial class ReferenceSettingsRegistryTree
    {
        /// <summary>
        /// Our local callback
        /// </summary>
        private class RoutingServiceCallback : DriveSettingsRegistryTree<IManualRoutingService>, IRoutingServiceCallback
        {
            void IRoutingServiceCallback.ProcessMessage(MsgEventArgs details)
            {
                // We are not receiving anything
            }
        }
    }
}
