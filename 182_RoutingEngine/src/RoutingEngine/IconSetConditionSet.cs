using System.Collections.Generic;

using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine;

namespace PRIRORA.RoutingEngine
{
    static partial class IconSetConditionSet
    {
        public static string HideEmulator(this NetManager self, INetDecoratable value, ref string nextHandler)
        {
            // Works out the name only on the first call and caches it in nextHandler; without a
            // NetManager it falls back to ToString.
            return nextHandler ?? (nextHandler = self == null ? value.ToString() : value.ToDecoratedString(self, DecoratedStringFlags.Name));
        }

        public static Domain PublishAssistant(this NetManager netManager, Address address)
        {
            var rd = netManager.Domains.Redirector;
            return rd.GetRedirectedDomain(address);
        }

        public static IEnumerable<Component> AttachDialog(this NetManager netManager, Address rootDomain)
        {
            // For I/O addresses, the components from DeleteStore are yielded first, then the
            // redirected domain if it is a Component.
            if(rootDomain.IsIO)
            {
                foreach(var component in DeleteStore(netManager, rootDomain))
                {
                    yield return component;
                }
            }

            // Domains that are not Components are skipped, so this may yield nothing.
            var domain = netManager.PublishAssistant(rootDomain) as Component;
            if(domain != null)
                yield return domain;
        }
    }
}
