/*
 * Builds the shared state for a routing pane from a set of selected domains and answers routing
 * questions about them. The constructor filters the input, requires every remaining domain to
 * carry one common signal value and one common I/O style, stores the opposite style, and keeps the
 * redirected form of each domain as the subject list; any failed check leaves that list null.
 * Subclasses list candidates through CleanTextFile, and HideMemory fills a candidate's routed and
 * routable flags by comparing existing links with the subject addresses. The static fields hold
 * delegates that are created on first use and then reused by all instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Permissions;
using PRIRORA.SolraLor.Priority;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.NetworkTypes.RoutingAssignerArgs.ext;
using PRIRORA.RoutingEngine;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    public abstract class ActivitySerializerPaneSite
    {
        /// <summary>
        /// Factory signature for creating a pane site from a set of subject domains.
        /// </summary>
        public delegate ActivitySerializerPaneSite FileListPaneSite(
            IEnumerable<Domain> subjectDomains);

        private readonly Signals childHandler;
        private readonly IoStyle sessionPosition;
        private Domain[] idInstance;
        private Layers userDataAvailable;

        /// <summary>
        /// Cached delegates for the static mapping helpers below; each is assigned through ?? on
        /// first use and then shared by every instance.
        /// </summary>
        static Func<Domain, Address> containerInstance;
        static Func<Route, Address> nameHandle;
        static Func<Route, Address> firstVersion;
        static Func<ICarriesSignals, Signals> nameLength;
        static Func<Domain, IoStyle> namesList;

        static Func<AuthenticatedAddress, Address> firstOptions;

        public abstract IEnumerable<RoutingDomain> CleanTextFile();

        /// <summary>
        /// Each early return leaves SubjectDomains null, so UncheckAddin is false and Exit is
        /// empty. The signal and style checks run only on the filtered domains. Example: two source
        /// domains carrying the same signals give DisconnectBookmark DESTINATION, and their
        /// redirected forms become the subjects.
        /// </summary>
        protected ActivitySerializerPaneSite(IEnumerable<Domain> childHandler)
        {

            var l = DisableBookmark(childHandler).ToArray();

            if (l.Length == 0)
            {
                return;
            }

            if (!CleanTeltanex(l,
                              out this.childHandler))
            {
                return;
            }

            sessionPosition = CleanReference(l);

            if (sessionPosition == IoStyle.NONE)
            {
                return;
            }

            // Subjects are stored in redirected form, so Exit and the route checks use the
            // redirected addresses rather than the ones passed in.
            SubjectDomains = l.Select(ExtractPartition).RebuildNode().ToArray();
        }

        public TeltanexAttributePaneSite UnregisterProcess
        {
            get { return Router.ShowMenuItem; }
        }

        protected Domain[] SubjectDomains
        {
            get { return idInstance; }
            private set { idInstance = value; }
        }

        public IEnumerable<Address> Exit
        {
            get {
                return SubjectDomains == null
                           ? Enumerable.Empty <Address>()
                           : SubjectDomains.Select( containerInstance ?? ( containerInstance = SearchPath ) );
            }
        }

        /// <summary>
        /// Flips DisconnectBookmark back, so after a successful construction this yields the I/O
        /// style the subject domains share.
        /// </summary>
        public IoStyle ToggleConnection
        {
            get {
                switch (DisconnectBookmark)

                {
                    case IoStyle.NONE:
                        return IoStyle.NONE;
                    case IoStyle.SOURCE:
                        return IoStyle.DESTINATION;
                    case IoStyle.DESTINATION:
                        return IoStyle.SOURCE;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        /// <summary>
        /// True only when construction passed every check and at least one subject remains.
        /// </summary>
        public bool UncheckAddin
        {
            get { return SubjectDomains != null && SubjectDomains.Length > 0; }
        }

        public Signals IncreasePane
        {
            get { return childHandler; }
        }

        public IoStyle DisconnectBookmark
        {
            get { return sessionPosition; }
        }

        public Layers LayerFilter
        {
            get { return userDataAvailable; }
            set { userDataAvailable = value; }
        }

        public IRedirectsDomains ExtractToolbar
        {
            get { return OrderTreeNode.Domains.Redirector; }
        }

        public NetManager OrderTreeNode
        {
            get { return UnregisterProcess.SelectAction; }
        }

        /// <summary>
        /// A null input gives an empty sequence, which makes the constructor stop at its first
        /// check.
        /// </summary>
        private IEnumerable<Domain> DisableBookmark(IEnumerable<Domain> childHandler)
        {
            return childHandler == null
                       ? Enumerable.Empty<Domain>()
                       : childHandler.Where(FreeNode);
        }

        /// <summary>
        /// Keeps component addresses, and keeps I/O addresses only when the domain registry reports
        /// at least one sub-domain for them; null entries and all other addresses are dropped.
        /// </summary>
        private bool FreeNode(Domain childHandler)
        {
            if (childHandler == null)
            {
                return false;
            }

            Address l = childHandler.Address;

            return l.IsComponent
                   || l.IsIO && OrderTreeNode.Domains.GetSubDomains(l, IoStyle.NONE, 0).Any();
        }

        /// <summary>
        /// Collects the far ends of existing routes from every subject address, with duplicates
        /// removed.
        /// </summary>
        protected IEnumerable<Address> FormatIcon()
        {
            return Exit.SelectMany(ChangeNetwork).Distinct();
        }

        /// <summary>
        /// A source address yields each route's destination and a destination address yields each
        /// route's source; any other style contributes nothing.
        /// </summary>
        private IEnumerable<Address> ChangeNetwork(Address childHandler)

        {
            switch (childHandler.IOStyle)
            {
                    
                case IoStyle.SOURCE:
                    return UnregisterProcess.SortDockingPane.OrderTemplate(childHandler,
                                                          IoStyle.NONE)
                                          .Select(nameHandle ?? (nameHandle = ShowDockingPane));
                case IoStyle.DESTINATION:
                    return UnregisterProcess.SortDockingPane.OrderTemplate(childHandler,
                                                          IoStyle.NONE)
                                          .Select(firstVersion ?? (firstVersion = ClearTextFile));
                default:
                    return Enumerable.Empty<Address>();
            }
        }

        /// <summary>
        /// Fails with signals 0 when any domain does not implement ICarriesSignals, or when the
        /// domains carry more or fewer than one distinct signal value. An empty collection also
        /// fails, because it has no distinct value.
        /// </summary>
        private static bool CleanTeltanex(ICollection<Domain> childHandler,
                                          out Signals sessionPosition)
        {
            var l = childHandler.OfType<ICarriesSignals>()
                                     .ToArray();

            if (l.Length != childHandler.Count)
            {
                sessionPosition = 0;
                return false;
            }

            Signals[] m = l.Select(nameLength ?? (nameLength = ResolveConfig)).Distinct().ToArray();

            if (m.Length != 1)
            {
                sessionPosition = 0;
                return false;
            }

            sessionPosition = m.First();

            return true;
        }

        /// <summary>
        /// Returns the style opposite to the one all domains share; mixed styles or a shared NONE
        /// give NONE, which the constructor treats as failure.
        /// </summary>
        private static IoStyle CleanReference(IEnumerable<Domain> childHandler)
        {
            IoStyle[] l = childHandler.Select(namesList
                                               ?? (namesList = ShowStub)).Distinct().ToArray();

            if (l.Length != 1)
            {
                return IoStyle.NONE;
            }

            switch (l[0])
            {
                case IoStyle.NONE:
                    return IoStyle.NONE;
                case IoStyle.SOURCE:
                    return IoStyle.DESTINATION;
                case IoStyle.DESTINATION:
                    return IoStyle.SOURCE;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Copies display data from the domain; the nested list is assigned as given and may be
        /// null.
        /// </summary>
        protected static RoutingDomain NavigateActivator(Domain childHandler, List<RoutingDomain> sessionPosition)
        {
            var l = new RoutingDomain
                         {
                             AddressString = childHandler.Address.ToString(),
                             IoStyle = childHandler.Address.IOStyle,
                             DisplayName = childHandler.Name,
                             IsOnline = childHandler.NetStatus == NetworkStatus.OPENED,
                             IsCollapsible = PageManagerPaneSite.OrderDisk(childHandler),
                             Arrangement = childHandler.Arrangement,
                             Nested = sessionPosition
                         };
            return l;
        }

        /// <summary>
        /// Default hook that returns the given candidates unchanged; as an iterator it does nothing
        /// until the caller enumerates it.
        /// </summary>
        public virtual IEnumerable<RoutingDomain> ChangeMethod(Route childHandler,
                                                                IEnumerable<RoutingDomain> sessionPosition)
        {
            foreach (RoutingDomain v in sessionPosition)
            {
                yield return v;
            }
        }

        /// <summary>
        /// Same pass-through as ChangeMethod, for subclasses to override.
        /// </summary>
        public virtual IEnumerable<RoutingDomain> FindDockingPane(Route childHandler,
                                                                   IEnumerable<RoutingDomain> sessionPosition)
        {
            foreach (RoutingDomain v in sessionPosition)
            {
                yield return v;
            }
        }

        /// <summary>
        /// Returns false, leaving the candidate untouched, when its address string names no known
        /// domain.
        /// </summary>
        protected bool HideMemory(RoutingDomain childHandler)
        {
            var l = Address.Parse(childHandler.AddressString);
            Domain m = OrderTreeNode.Domains.GetDomain(l);

            if (m == null)
            {
                return false;
            }

            HideMemory(childHandler, m);

            return true;
        }

        /// <summary>
        /// A domain that carries no signals, or has no redirected domain, gets its flags reset.
        /// Otherwise the authenticated addresses already linked to the redirected domain are
        /// counted. If any of them equals or is nested in a subject address, the candidate is
        /// marked as routed to the subject and not routable.
        /// </summary>
        protected void HideMemory(RoutingDomain childHandler, Domain sessionPosition)
        {
            var l = sessionPosition as ICarriesSignals;

            if (l == null)
            {
                childHandler.ResetRoutability();

                return;
            }

            Domain m = ExtractToolbar.GetRedirectedDomain(sessionPosition.Address);

            if (m == null)
            {
                childHandler.ResetRoutability();

                return;
            }

            AuthenticatedAddress[] n = UnregisterProcess.SortDockingPane.LoadEmulator(m.Address);

            int o = n.Length;

            if (o > 0)
            {
                childHandler.AnyIsRouted = true;

                IEnumerable<Address> p = n.Select(firstOptions
                                                          ?? ( firstOptions = DeployMenuItem ) );

                bool q = p.Any(ExtractFunction);

                childHandler.SubjectIsRouted = q;

                if (q)
                {
                    childHandler.SubjectIsRoutable = false;

                    return;
                }
            }
            else
            {
                childHandler.AnyIsRouted = false;
                childHandler.SubjectIsRouted = false;
            }

            // A source is routable whenever it is not already linked to a subject; this check uses
            // the original address, not the redirected one.
            if (sessionPosition.Address.IsSource)
            {
                childHandler.SubjectIsRoutable = true;

                return;
            }

            // A destination is routable only while its summing count exceeds its existing links.
            // SummingCount 2 with one link gives true, SummingCount 1 with one link gives false,
            // and a non-summing destination is never routable here.
            var r = sessionPosition as ISumsSignals;

            childHandler.SubjectIsRoutable = r == null ? false : r.SummingCount > o;
        }

        private Domain ExtractPartition(Domain childHandler)
        {
            return ExtractToolbar.GetRedirectedDomain(childHandler.Address);
        }

        private static Address SearchPath(Domain childHandler)
        {
            return childHandler.Address;
        }

        private static Address ShowDockingPane(Route childHandler)
        {
            return childHandler.Destination.Address;
        }

        private static Address ClearTextFile(Route childHandler)
        {
            return childHandler.Source.Address;
        }

        private static Signals ResolveConfig(ICarriesSignals childHandler)
        {
            return childHandler.CarriedSignals;
        }

        private static IoStyle ShowStub(Domain childHandler)
        {
            return childHandler.Address.IOStyle;
        }

        private static Address DeployMenuItem(AuthenticatedAddress childHandler)
        {
            return childHandler.Address;
        }

        /// <summary>
        /// True when any subject address equals or contains the given address; Exit is rebuilt on
        /// every call.
        /// </summary>
        private bool ExtractFunction(Address childHandler)
        {
            return Exit.Any(output => output.EqualsOrNests(childHandler));
        }
    }
}
