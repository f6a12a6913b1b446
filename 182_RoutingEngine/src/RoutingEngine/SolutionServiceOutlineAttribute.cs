/*
 * Extension helpers on NetManager for display text, redirected domains and the components behind
 * an address.
 */
using System.Collections.Generic;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;

namespace PRIRORA.RoutingEngine
{
    internal static partial class SolutionServiceOutlineAttribute
    {
        public static string SearchActivity(this NetManager netManager, INetDecoratable item, ref string cachedText)
        {
            // Computes the text only while cachedText is null and stores it through the ref, so
            // later calls return the stored string; without a net manager, plain ToString is used.
            return cachedText ?? ( cachedText = netManager == null ? item.ToString() : item.ToDecoratedString(DecoratedStringFlags.Compact));
        }

        public static Domain ReplacePage(this NetManager netManager, Address address)
        {
            return (netManager.Domains.Redirector.GetRedirectedDomain(address));
        }

        public static IEnumerable<Component> AttachWindow(this NetManager netManager, Address address)
        {
            if (address.IsIO)
            {
                foreach (var component in ShowNetwork(netManager, address))
                    yield return component;
            }

            // Runs for IO and non-IO addresses alike, after any IO components have been yielded.
            var redirected = ReplacePage(netManager, address) as Component;
            if (redirected != null)
                yield return redirected;
        }
    }
}
