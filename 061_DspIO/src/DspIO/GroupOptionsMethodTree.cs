/*
 * An extension method wraps any class routable in a RoutableLeg whose id is fixed at zero, so
 * callers can build a leg without a registry lookup.
 */
using PRIRORA.DspIO;
using PRIRORA.RoutingEngine;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform.Composition;

namespace DspIO
{
    internal static class GroupOptionsMethodTree
    {
        /// <summary>
        /// Fixed id used for every leg made here, unlike registry-resolved legs, which carry the id
        /// from the lookup.
        /// </summary>
        public const int outputCollection = 0;
        public static RoutableLeg<TRoutable> PublishLine<TRoutable>(this TRoutable routable) where TRoutable : class, IRoutable
        {
            return new RoutableLeg<TRoutable>(routable, outputCollection);
        }
    }
}
