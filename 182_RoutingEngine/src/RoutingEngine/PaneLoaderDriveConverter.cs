/*
 * Extension helpers on NetManager: cache a value's decorated text, find the domain an address
 * redirects to, and list components for an IO or component address; CleanAspect combines the
 * sub-domain lookup with AddCommand's redirect.
 */
using System.Collections.Generic;
using System.Linq;

using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// Common things for the RoutingEngine assembly.
    /// </summary>
    static partial class PaneLoaderDriveConverter
    {
        public static string OrderResource(this NetManager netManager, INetDecoratable value, ref string lazyDecorated)
        {
            // Fills the caller's cache only while it is null, so later calls return the stored
            // text; with no NetManager, plain ToString is used.
            return lazyDecorated ?? (lazyDecorated = netManager == null ? value.ToString() : value.ToDecoratedString(DecoratedStringFlags.Default));
        }

        public static Domain AddCommand(this NetManager netManager, Address address)
        {
            return netManager.Domains.Redirector.GetRedirectedDomain(address);
        }

        public static IEnumerable<Component> CleanAspect(this NetManager netManager, Address address)
        {
            PriroraAssert.Assert(address.IsIO || address.IsComponent, "(address.IsIO || address.IsComponent) is false.");

            if (address.IsIO)
            {
                // An IO address first yields the components registered under it.
                foreach (Component component in netManager.Domains.GetSubDomains(address).OfType<Component>())
                {
                    yield return component;
                }
            }

            // Runs for IO and component addresses alike, so a component address yields only its
            // redirect; duplicates are not removed.
            if (AddCommand(netManager, address) is Component redirectedComponent)
            {
                yield return redirectedComponent;
            }
        }
    }
}
