/*
 * Builds and tears down routes for a fixed, non-empty set of addresses that must all share one I/O
 * style, which the constructor checks. BuildDatabase pairs those addresses with caller-supplied
 * ones into a LineLayoutServerLayout, putting them in an order set by the shared style, logs it
 * and hands it to the server reached through the creator. OrderControl walks the stored addresses
 * lazily and asks the server to clear routes within each one's redirected domain. Server and
 * Manager both read through m_Creator, so they rely on it not having been cleared by disposal. The
 * static class adds route and domain lookups as extension methods.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;
using Result = PRIRORA.RoutingEngine.Result;

namespace RoutingEngine.ClientServices
{
    class ComponentTypeServerLayout : Utils.StubInfoServerLayout
    {
        readonly TraceSource traceSource;
        TemplateListServerLayout m_Creator;
        readonly Address[] addresses;
        readonly RoutingAssignerArgs.IoStyle ioStyle;

        public ComponentTypeServerLayout(IEnumerable<Address> args, TemplateListServerLayout instance, TraceSource pxy)
        {
            traceSource = pxy;
            m_Creator = instance;

            // The input is copied once into an array, so later changes to the caller's sequence
            // have no effect, and the emptiness check sees the real count.
            addresses = args.ToArray();
            if (addresses.Length == 0)
                throw new ArgumentException("At least one Address is required", "addresses");

            // The count of distinct styles must be exactly one; for example two Peripheralists
            // addresses and one CanonicalNotation address give two distinct styles and throw. Zero
            // cannot occur because an empty set was already rejected.
            var mixedStyles = addresses.Select(GetIOStyle).Distinct().ToArray();
            if (mixedStyles.Length != 1)
                throw new ArgumentException("Provided addresses are of mixed I/O style", "addresses");

            ioStyle = mixedStyles.First();
        }

        ServerFactoryServerLayout Server { get { return m_Creator.QuoteReference; } }
        NetManager Manager { get { return m_Creator.UncheckMethod; } }

        public Result[] BuildDatabase(IEnumerable<Address> args, bool replace)
        {
            LineLayoutServerLayout layout;

            // The shared style decides which set comes first: for Peripheralists the stored
            // addresses are the first constructor argument and the caller's the second, and for
            // CanonicalNotation the order is swapped. Any other style value throws.
            switch (ioStyle)
            {
                case RoutingAssignerArgs.IoStyle.Peripheralists:
                    layout = new LineLayoutServerLayout(addresses, args) { Replace = replace };
                    break;

                case RoutingAssignerArgs.IoStyle.CanonicalNotation:
                    layout = new LineLayoutServerLayout(args, addresses) { Replace = replace };
                    break;

                default:
                    throw new ArgumentException("Provided addresses are of invalid I/O style", "subjectsAddresses");
            }

            // The layout is rendered with verbose flags only for the system trace that follows.
            string textMsg = layout.ToDecoratedString(m_Creator.UncheckMethod, DecoratedStringFlags.Verbose);
            PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0,
                "Attempting to make routes: {0}", textMsg);

            return Server.QuoteReference(layout);
        }
        
        
        /// <summary>
        /// As an iterator, nothing runs until the result is enumerated, and each enumeration
        /// repeats the redirect lookups and server calls. It yields one result array per stored
        /// address, in array order.
        /// </summary>
        public IEnumerable<Result[]> OrderControl()
        {
            foreach (var address in addresses)
            {
                traceSource.TraceEvent(TraceEventType.Information, 0, "UnmakeRoutes: processing routed domain \"{0}\"", address);

                
                var domain = Manager.Domains.Redirector.GetRedirectedDomain(address);
                
                var thisDomainString = domain.ToDecoratedString(Manager, DecoratedStringFlags.None);
                
                
                var msg = string.Format
                    (
                    "Attempting to unmake routes within {0} (redirected from {1}).",
                    thisDomainString,
                    address
                    );
                
                traceSource.TraceEvent
                    (TraceEventType.Verbose, 0, "UnmakeRoutes: {0}", msg);
                
                
                PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0, msg);

                // The clear request runs from the local ID to the redirected domain's address, not
                // to the stored address itself.
                yield return Server.CleanAddin
                    (Manager.LocalID, domain.Address);
            }
        }

        protected override void ConnectProject(bool disposing)
        {
            // The finally block makes sure the base cleanup runs even if clearing the reference
            // throws, and the reference is dropped only when disposing is true.
            try
            {
                if (disposing)
                    m_Creator = null;
            }
            finally
            {
                base.ConnectProject(disposing);
            }
        }

        static RoutingAssignerArgs.IoStyle GetIOStyle(Address arg)
        {
            return arg.IOStyle;
        }

        static bool IsNotFullyMasked(Address arg)
        {
            return arg != Address.FullyMasked;
        }

        
        /// <summary>
        /// Callers fill the public fields. Both CleanAddin wrappers use the stored address, as the
        /// first argument in QuoteReference and as the second in GenerateDockingPane.
        /// </summary>
        sealed class NetworkScopeServerLayout
        {
            public Address address;
            public Route[] classRef;
            public List<Address> outgoing;
            public ComponentTypeServerLayout source;

            public IEnumerable<Address> DisconnectAspect()
            {
                var routes = classRef;
                
                return routes.Select(route => route.Destination.Address);
            }
            
            public Result[] QuoteReference(Address arg)
            {
                return source.Server.CleanAddin(address, arg);
            }

            public IEnumerable<Address> UncheckMethod()
            {
                return classRef.Select(route => route.Source.Address);
            }

            public Result[] GenerateDockingPane(Address arg)
            {
                return source.Server.CleanAddin(arg, address);
            }

            public IEnumerable<Address> DisableWindow(Address arg)
            {
                // Keeps each outgoing address x for which arg.EqualsOrNests(x) is true.
                return outgoing.Where(arg.EqualsOrNests);
            }
        }
    }
    
    public static class OutlineTreeServerLayout
    {
        public static IEnumerable<Address> SearchPartition(this TemplateListServerLayout instance,
            Address addr)
        {
            Func<Route, Address> selector;
            
            // The address's style picks which end of each route is returned. Any style without a
            // selector yields an empty sequence and skips the query, while the query itself always
            // asks for both styles.
            switch (addr.IOStyle)
            {
                case RoutingAssignerArgs.IoStyle.Peripheralists:
                    selector = (Route route) => route.Destination.Address;
                    break;
                case RoutingAssignerArgs.IoStyle.CanonicalNotation:
                    selector = (Route route) => route.Source.Address;
                    break;
                default:
                    return Enumerable.Empty<Address>();
            }

            return instance.ExitActivator.DetachSelection(addr, RoutingAssignerArgs.IoStyle.Both).Select(selector);
        }
        
        
        public static IEnumerable<Route> DeployIcon(this TemplateListServerLayout instance,
            Domain domain,
            RoutingAssignerArgs.IoStyle style)
        {
            return instance.ExitActivator.DetachSelection(domain.Address, style);
        }
        
        
        public static Address PrintStub(this TemplateListServerLayout instance,
            Address addr)
        {
            // An unknown address gives Address.FullyMasked instead of null.
            var domain = instance.UncheckMethod.Domains.GetDomain(addr);
            if (domain == null)
                return Address.FullyMasked;

            var alias = domain.Aliasing;
            // If the domain has an alias, the lookup uses the alias; otherwise it uses the given
            // address.
            var actual = alias == Domain.NoAlias ? addr : alias;

            return AddinEditorServerLayout.ExitActivator(instance, actual);
        }

        
        public static Domain DisconnectAspect(this DomainsManager reg, Address addr)
        {
            // I/O addresses are looked up directly. Any other address is resolved through its
            // nester's spanning domain, whose address is superimposed on addr to find the final
            // domain, and the result is null when no spanning domain is registered.
            if (addr.IsIO)
                return reg.AffinityRegistry.Lookup(addr);

            var spanning = reg.AffinityRegistry.Lookup(addr.CreateNester());
            if (spanning == null)
                return null;

            return reg.GetDomain(spanning.Address.SuperimposeOn(addr));
        }
    }
}
