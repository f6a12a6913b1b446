/*
 * Carries one RoutingDeviceAudioSourcesAndDests to event handlers. The property hands back that
 * same instance, so a handler that reads it after disposal gets ObjectDisposedException.
 */
using System;

namespace PRIRORA.DanteRouting.IO
{
    public class RoutingDeviceAudioSourcesAndDestsEventArgs : EventArgs
    {
        private readonly RoutingDeviceAudioSourcesAndDests routingDeviceAudioSourcesAndDests;

        public RoutingDeviceAudioSourcesAndDestsEventArgs(RoutingDeviceAudioSourcesAndDests routingDeviceAudioSourcesAndDests)
        {
            this.routingDeviceAudioSourcesAndDests = routingDeviceAudioSourcesAndDests;
        }

        public RoutingDeviceAudioSourcesAndDests RoutingDeviceAudioSourcesAndDests => routingDeviceAudioSourcesAndDests;
    }
}
