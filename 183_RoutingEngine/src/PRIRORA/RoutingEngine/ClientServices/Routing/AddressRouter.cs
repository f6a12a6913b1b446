using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.RoutingEngine.ClientServices;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.StatusBarLib;
using PRIRORA.UtilsLib;
using IoStyle = PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle;

namespace PRIRORA.RoutingEngine.ClientServices.Routing
{
    public class AddressRouter : DisposableObject
    {
        private Router _router;
        private readonly Address[] _addresses;
        private readonly IoStyle _ioStyle;

        public AddressRouter(IEnumerable<Address> addresses, Router router)
        {
            PriroraAssert.Assert(addresses != null, "addresses != null");
            PriroraAssert.Assert(router != null, "router != null");

            _router = router;
            _addresses = addresses.ToArray();
            if (_addresses.Length == 0)
                throw new ArgumentException("At least one Address is required", "addresses");
            _ioStyle = _addresses.First().IOStyle;

#if DEBUG
            VerifySingleIoStyle();
#endif // DEBUG
        }

        [Conditional("DEBUG")]
        private void VerifySingleIoStyle()
        {
            HashSet<IoStyle> r = new HashSet<IoStyle>();
            foreach (Address u in _addresses)
            {
                if (!r.Contains(u.IOStyle))
                    r.Add(u.IOStyle);
            }
            if (r.Count != 1)
                throw new ArgumentException("Provided addresses are of mixed I/O style", "addresses");
        }

        private static readonly SeverityTraceSource s_traceSource =
            new SeverityTraceSource("AddressRouter", SourceLevels.Information);

        private RoutingServer Server
        {
            get { return _router.RoutingServer; }
        }

        private NetManager Manager
        {
            get { return NetManager.Instance; }
        }

        private Address GetRedirectedAddress(Address address, out string decoratedDomain)
        {
            Domain r = Manager.Domains.Redirector.GetRedirectedDomain(address);
            decoratedDomain = r.ToDecoratedString(DecoratedStringFlags.None);
            s_traceSource.TraceEvent(TraceEventType.Verbose, 0,
                string.Format("UnmakeRoutes: mapped \"{0}\" to \"{1}\"", address, decoratedDomain));

            return r.Address.GetAddressForRouting();
        }

        private Address GetRedirectedAddress(Address address)
        {
            Address r = Manager.Domains.Redirector.GetRedirectedDomain(address).Address.
                GetAddressForRouting();
            s_traceSource.TraceEvent(TraceEventType.Verbose, 0,
                string.Format("UnmakeRoutes: mapped \"{0}\" to \"{1}\"", address, r));

            return r;
        }

        #region Road Building

        public Result[] MakeRoutes(IEnumerable<Address> subjectsAddresses, RoutingBehaviour routingBehaviour)
        {
            PriroraAssert.Assert(subjectsAddresses != null);

            AddressedRoutesSpecifier r;
            switch (_ioStyle)
            {
                case IoStyle.Input:
                    r = new AddressedRoutesSpecifier(_addresses, subjectsAddresses);
                    break;
                case IoStyle.Output:
                    r = new AddressedRoutesSpecifier(subjectsAddresses, _addresses);
                    break;
                default:
                    throw new ArgumentException("Provided addresses are of invalid I/O style",
                        "subjectsAddresses");
            }
            r.Behaviour = routingBehaviour ?? RoutingBehaviour.DefaultBehaviour;

            return Server.MakeRoutes(r);
        }

        public IEnumerable<Result[]> UnmakeAllRoutes()
        {
            foreach (Address t in _addresses)
            {
                s_traceSource.TraceEvent(TraceEventType.Verbose, 0,
                    string.Format("UnmakeAllRoutes: processing routed domain \"{0}\"", t));

                Address u = GetRedirectedAddress(t);
                yield return Server.UnmakeAllRoutesOfClientWithinDomain(
                    Manager.LocalId,
                    u,
                    message => StatusBar.SendMessage(new WarningMsgEventArgs(message)),
                    "UnmakeAllRoutes");
            }
        }

        public IEnumerable<Result[]> UnmakeRoutes(IEnumerable<Address> subjectAddresses,
            string reason)
        {
            PriroraAssert.Assert(subjectAddresses != null);

            List<Address> redirectedSubjects = new List<Address>();
            foreach (Address subject in subjectAddresses)
                redirectedSubjects.Add(GetRedirectedAddress(subject));

            foreach (Address address in _addresses)
            {
                s_traceSource.TraceEvent(TraceEventType.Verbose, 0,
                    string.Format("UnmakeRoutes: processing routed domain \"{0}\"", address));

                Address domainAddress = GetRedirectedAddress(address, out string decoratedDomain);
                Route[] routesWithinDomain =
                    RouteDatabase.Instance.GetRoutesWithinDomain(domainAddress, IoStyle.None);
                s_traceSource.TraceEvent(TraceEventType.Verbose, 0, "UnmakeRoutes: got routes: {0}",
                    routesWithinDomain.Any() ? routesWithinDomain.AsString(false, true, " ") : "NONE");

                Func<IEnumerable<Address>> routingAddressesGetter;
                Func<Address, Result[]> unmakeRoute;
                if (domainAddress.IsSource)
                {
                    routingAddressesGetter = () => GetDestinations(routesWithinDomain);
                    unmakeRoute = target => Server.UnmakeRoutes(domainAddress, target, reason);
                }
                else if (domainAddress.IsDestination)
                {
                    routingAddressesGetter = () => GetSources(routesWithinDomain);
                    unmakeRoute = source => Server.UnmakeRoutes(source, domainAddress, reason);
                }
                else
                    continue;

                List<Address> t = new List<Address>();
                foreach (Address v in routingAddressesGetter())
                    t.Add(v);

                List<Address> w = new List<Address>();
                foreach (Address subject in redirectedSubjects)
                {
                    if (subject.GetAddressForRouting() == Address.FullyMasked)
                    {
                        // go on to the next
                        continue;
                    }

                    foreach (Address queryAddress in t)
                    {
                        if (subject.EqualsOrNests(queryAddress))
                        {
                            w.Add(subject);
                            break;
                        }
                    }
                }

                foreach (Address l in w)
                {
                    yield return unmakeRoute(l);
                    t.Remove(l);
                }
            }
        }

        private static IEnumerable<Address> GetSources(Route[] routes)
        {
            Address[] r = new Address[routes.Length];
            for (int s = 0; s < routes.Length; s++)
                r[s] = routes[s].Source.Address;
            return r;
        }

        private static IEnumerable<Address> GetDestinations(Route[] routes)
        {
            Address[] r = new Address[routes.Length];
            for (int s = 0; s < routes.Length; s++)
                r[s] = routes[s].Destination.Address;
            return r;
        }

        #endregion // Road Building

        #region Role Building

        protected override void Dispose(bool canDisposeManagedResources)
        {
            try
            {
                if (canDisposeManagedResources)
                {
                    _router = null;
                }
            }
            finally
            {
                base.Dispose(canDisposeManagedResources);
            }
        }

        #endregion // Role Building
    }
}
