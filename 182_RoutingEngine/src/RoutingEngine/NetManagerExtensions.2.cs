/*
 * Extensions on NetManager used by routing: they cache display text for decoratable items, resolve
 * an address's redirected domain, and list the components behind an address.
 */
using System.Collections.Generic;

using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;

namespace PRIRORA.RoutingEngine
{
   internal static partial class NetManagerExtensions
   {
      // Returns the cached text for the item, building and caching it on first use.
      public static string GetDecoratedString(this NetManager netManager, INetDecoratable decoratable, ref string cachedString)
      {
         // With a null netManager the plain ToString text is cached in place of the full decorated
         // form, and later calls return that cached text even when a manager is given.
         return cachedString ?? (cachedString = netManager == null ? decoratable.ToString() : decoratable.ToDecoratedString(netManager, DecoratedStringFlags.Full));
      }

      public static Domain GetRedirectedDomain(this NetManager netManager, Address address)
      {
         return netManager.Domains.Redirector.GetRedirectedDomain(address);
      }

      public static IEnumerable<Component> GetComponents(this NetManager netManager, Address address)
      {
         // IO addresses yield the LoadEditor components first, then the redirected domain if it is
         // a Component.
         if (address.IsIO)
         {
            foreach (Component component in LoadEditor(netManager, address))
               yield return component;
         }

         Component redirectedComponent = netManager.GetRedirectedDomain(address) as Component;
         if (redirectedComponent != null)
            yield return redirectedComponent;
      }
   }
}
