/*
 * Extension helpers on the net manager: one caches an item's display text, and the others resolve
 * an address to its redirected domain and to the components found there.
 */
using System.Collections.Generic;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;

namespace PRIRORA.RoutingEngine
{
    internal static partial class QueueTypeBuilderType
    {
        public static string ClearCommand(
            this NetManager manager, INetDecoratable item, ref string cachedText)
        {
            // Text is built at most once per cache variable. A null manager falls back to plain
            // ToString, and a cache that is already set is returned even if the manager differs.
            return cachedText ?? (cachedText = manager == null ? item.ToString() : item.ToDecoratedString(manager, DecoratedStringFlags.None));
        }

        public static Domain IncreaseProcess(this NetManager manager, Address address)
        {
            return manager.Domains.Redirector.GetRedirectedDomain(address);
        }

        public static IEnumerable<Component> AllocateTemplate(
            this NetManager manager, Address address)
        {
            // IO addresses first yield the devices found at that address.
            if (address.IsIO)
                foreach (Component device in SearchDevice(manager, address))
                    yield return device;

            // Get the domain that 'address' is intended for.
            var domain = IncreaseProcess(manager, address) as Component;
            // IO addresses yield their devices before the domain. The domain is yielded only if it
            // is a Component, so a non-IO address yields at most one item.
            if (domain != null) yield return domain;
        }
    }
}
