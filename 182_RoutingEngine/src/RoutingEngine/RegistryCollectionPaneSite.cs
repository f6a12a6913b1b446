/*
 * Holds a snapshot of routing domains taken from a factory at construction, indexed by address
 * string, and answers route lookups for addresses and routes. The constructor copies the factory's
 * domains into an array and builds an address dictionary from them. CloseConfig reads that
 * dictionary, and ChangeMethod, FindDockingPane and CleanTextFile build on it. The two route-based
 * lookups turn a route into an address through the factory, map it to its original domain, look up
 * the matching domain and hand both to the factory for the final result. Disposing drops the
 * factory, after which those two lookups return nothing while the snapshot stays readable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;

namespace PRIRORA.RoutingEngine
{
    internal sealed class RegistryCollectionPaneSite
        : IEnumerable<PRIRORA.NetworkTypes.RoutingAssignerArgs.RoutingDomain>, IDisposable
    {
        private static ulong nextId = 0;
        private static readonly object nextIdLock = new object();
        private readonly ulong id;
        private ActivitySerializerPaneSite currentFactory;
        
        public RegistryCollectionPaneSite
            (ActivitySerializerPaneSite factory)
        {
            // Ids start at 0 and follow construction order; they are taken under a lock, so
            // instances built on different threads at once get distinct ids.
            lock (RegistryCollectionPaneSite.nextIdLock)
            {
                // For example, the first instance built gets id 0 and the second gets id 1;
                // AttachContext exposes this value.
                id = RegistryCollectionPaneSite.nextId;
                RegistryCollectionPaneSite.nextId++;
            }
            
            Factory = factory;
            // The domains are copied into an array once, so later enumeration sees this snapshot
            // and not the factory's current contents.
            this.routes = factory.CleanTextFile().ToArray();
            // ToDictionary throws ArgumentException if two domains share an AddressString, so
            // construction fails on duplicate addresses.
            this.routesByAddress = Utils.PaneTokenPaneSite.SearchServer<PRIRORA.NetworkTypes.RoutingAssignerArgs.RoutingDomain>(this.routes)
                .ToDictionary(route => route.AddressString);
        }

        public ulong AttachContext
        {
            get
            {
                return this.id;
            }
        }

        private ActivitySerializerPaneSite Factory
        {
            get
            {
                return this.currentFactory;
            }
            set
            {
                currentFactory = value;
            }
        }

        public IEnumerable<PRIRORA.NetworkTypes.RoutingAssignerArgs.RoutingDomain> CloseConfig
            (string address)
        {
            PRIRORA.NetworkTypes.RoutingAssignerArgs.RoutingDomain route;
            // This method yields zero or one domain, and because it is an iterator, the lookup
            // runs only when the result is enumerated.
            if (this.routesByAddress.TryGetValue(address, out route))
                yield return route;
        }

        private static PRIRORA.SolraLor.Address DisableNode
            (PRIRORA.SolraLor.Address address)
        {
            // When the redirector knows an original domain, its address replaces the given one;
            // otherwise the address is returned unchanged.
            Domain nsh = PRIRORA.RoutingEngine.Router.ShowMenuItem.SelectAction.Domains.Redirector.GetOriginalDomain(address);
            if ((object)nsh == null)
                return address;
            return nsh.Address;
        }

        public PRIRORA.SolraLor.Domains.Domain ChangeMethod
            (PRIRORA.SolraLor.Address hostAddress)
        {
            IManagesDomains d = PRIRORA.RoutingEngine.Router.ShowMenuItem.SelectAction.Domains;
            // A non-host address is replaced by its nester before the domain lookup.
            PRIRORA.SolraLor.Address address = hostAddress.IsHostID ? hostAddress : hostAddress.CreateNester();
            Domain nd = d.GetDomain(address);

            if ((object)nd == null)
                return null;
            // if cannot find the route, perform address.CreateNester() and try to find the route again (recursively).
            if (!this.CloseConfig(nd.Address.ToString()).Any())
            {
                // A host address with no matching route still returns its domain. A non-host
                // address retries from the nested address, and a null from that retry becomes the
                // result.
                if (address.IsHostID)
                    return nd;
                else
                    nd = this.ChangeMethod(address);
            }
            return nd;
        }

        public IEnumerable<PRIRORA.NetworkTypes.RoutingAssignerArgs.RoutingDomain> FindDockingPane
            (PRIRORA.RoutingEngine.Route route)
        {
            ActivitySerializerPaneSite fsa = this.Factory;
            // Factory is null after Dispose, so a disposed instance returns an empty sequence.
            if (fsa == null)
                return Enumerable.Empty<PRIRORA.NetworkTypes.RoutingAssignerArgs.RoutingDomain>();
            PRIRORA.SolraLor.Address SolraLorAddress = MethodDictionaryPaneSite.LoadMenuItem(route, fsa.ToggleConnection);
            // A fully masked address gives no usable lookup key, so the result is empty.
            if (SolraLorAddress == PRIRORA.SolraLor.Address.FullyMasked)
                return Enumerable.Empty<PRIRORA.NetworkTypes.RoutingAssignerArgs.RoutingDomain>();
            PRIRORA.SolraLor.Address ssa = DisableNode(SolraLorAddress);
            var routes = this.CloseConfig(ssa.ToString());
            // The possibly empty, lazy lookup is passed to the factory; this method differs from
            // CleanTextFile only in which factory method combines the route and the domains.
            return fsa.ChangeMethod(route, routes);
        }

        public IEnumerable<PRIRORA.NetworkTypes.RoutingAssignerArgs.RoutingDomain> CleanTextFile
            (PRIRORA.RoutingEngine.Route route)
        {
            ActivitySerializerPaneSite fsa = this.Factory;
            if (fsa == null)
                return Enumerable.Empty<PRIRORA.NetworkTypes.RoutingAssignerArgs.RoutingDomain>();
            PRIRORA.SolraLor.Address SolraLorAddress = MethodDictionaryPaneSite.LoadMenuItem(route, fsa.ToggleConnection);
            if (SolraLorAddress == PRIRORA.SolraLor.Address.FullyMasked)
                return Enumerable.Empty<PRIRORA.NetworkTypes.RoutingAssignerArgs.RoutingDomain>();
            PRIRORA.SolraLor.Address ssa = DisableNode(SolraLorAddress);
            var routes = this.CloseConfig(ssa.ToString());
            return fsa.FindDockingPane(route, routes);
        }
        
        // IMPLEMENTATION OF IEnumerable<PRIRORA.NetworkTypes.RoutingAssignerArgs.RoutingDomain>!
        public IEnumerator<PRIRORA.NetworkTypes.RoutingAssignerArgs.RoutingDomain> GetEnumerator()
        {
            // Enumeration walks the array built at construction, in its order.
            foreach (var route in this.routes)
            {
                yield return route;
            }
        }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        // FINALIZATION
        ~RegistryCollectionPaneSite() { this.Dispose(); }
        public void Dispose() { this.Dispose(true); GC.SuppressFinalize(this); }
        /// <summary>
        /// Only the factory reference is cleared; the array and dictionary remain, so enumeration
        /// and CloseConfig keep working after disposal.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.Factory = null;
            }
        }

        // PRIVATE!
        private readonly PRIRORA.NetworkTypes.RoutingAssignerArgs.RoutingDomain[] routes;
        private readonly Dictionary<string, PRIRORA.NetworkTypes.RoutingAssignerArgs.RoutingDomain> routesByAddress;
    }
}
