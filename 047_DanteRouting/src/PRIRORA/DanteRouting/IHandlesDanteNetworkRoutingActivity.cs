using System.Collections.Generic;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;

namespace PRIRORA.DanteRouting
{
    /// <summary>
    /// Callbacks for Dante subscription outcomes, so routing state can follow what the network
    /// actually did.
    /// </summary>
    public interface IHandlesDanteNetworkRoutingActivity
    {
        /// <summary>
        /// Handles Dante subscriptions that are known to have been broken.
        /// </summary>
        /// <param name="unmadeRoutes">Routes corresponding to unmade Dante audio subscriptions</param>
        /// <param name="clientId">ID of Host that requested re-routing</param>
        void HandleRoutesUnmade(Dictionary<Route, Result> unmadeRoutes, HostID clientId);

        /// <summary>
		/// Handles routes known to have been replaced.
		/// </summary>
		/// <param name="replacedRoute">Route corresponding to the Dante subscription which has been replaced.</param>
		void HandleRouteReplaced(Route replacedRoute, HostID clientId);

        /// <summary>
        /// Ensures <paramref name="danteDest"/> is not subscribed to any Dante source.
        /// </summary>
        void HandleNoSubscription(IDanteAudioDest danteDest);
    }
}
