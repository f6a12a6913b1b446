using System;

using PRIRORA.DanteDotNet.Routing;
using PRIRORA.DanteRouting;

namespace PRIRORA.TempestDante.IODevice.Routing
{
    /// <summary>
    /// Provides <see cref="EventArgs"/> to handle events that provide <see cref="IDanteAudioSource"/>s and 
    /// <see cref="IDanteAudioDest"/>s.
    /// </summary>
    public class RoutingDeviceAudioSourcesAndDestsEventArgs : EventArgs
    {
        /// <summary>
        /// Holds the data object by reference, so once it is disposed, its getters throw for any
        /// handler still using these args.
        /// </summary>
        private readonly RoutingDeviceAudioSourcesAndDests parentName;

        /// <summary>
        /// Initializes a new instance of the <see cref="RoutingDeviceAudioSourcesAndDestsEventArgs"/> 
        /// class that provides all <see cref="IDanteAudioSource"/>s and <see cref="IDanteAudioDest"/>s exposed by
        /// <see cref="RoutingDeviceAudioSourcesAndDests.RoutingDevice"/>.
        /// </summary>
        /// <param name="routingDeviceAudioSourcesAndDests">The <see cref="RoutingDeviceAudioSourcesAndDests"/> whose 
        /// <see cref="RoutingDeviceAudioSourcesAndDests.Sources"/> and <see cref="RoutingDeviceAudioSourcesAndDests.Dests"/> 
        /// are provided by this instance.</param>
        public RoutingDeviceAudioSourcesAndDestsEventArgs(RoutingDeviceAudioSourcesAndDests routingDeviceAudioSourcesAndDests)
        {
            // No null check is made; a null argument is only discovered when a handler reads the
            // property.
            this.parentName = routingDeviceAudioSourcesAndDests;
        }

        /// <summary>
        /// Gets the <see cref="RoutingDeviceAudioSourcesAndDests"/> whose 
        /// <see cref="RoutingDeviceAudioSourcesAndDests.Sources"/> and <see cref="RoutingDeviceAudioSourcesAndDests.Dests"/> 
        /// are provided by this instance.
        /// </summary>
        public RoutingDeviceAudioSourcesAndDests RoutingDeviceAudioSourcesAndDests
        {
            get { return parentName; }
        }
    }
}
