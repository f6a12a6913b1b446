/*
 * Resolves a client's addresses through the domain manager of a shared context. ShowDevice stores
 * the grouped results from SaveStub, derives a flat array of component addresses, and logs both
 * counts. Each address resolution pairs the redirected domain address with the result of the
 * subclass's ExitXmlFile.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Converters;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    abstract partial class TemplateEventArgsAspectToken
    {
        readonly OutlineContextAspectToken context;
        HostID client;

        protected TemplateEventArgsAspectToken(HostID client, OutlineContextAspectToken context)
        {
            this.context = context;
            Client = client;
        }

        public OutlineContextAspectToken SearchComponent
        {
            get { return context; }
        }

        protected IManagesDomains UncheckRegistry
        {
            get { return SearchComponent.SortTemplate.Domains; }
        }

        public HostID Client
        {
            get { return client; }
            private set { client = value; }
        }


        /// <summary>
        /// Holds one inner array per group produced by SaveStub. It is set through ShowDevice or by
        /// subclasses.
        /// </summary>
        public MenuHelperAspectToken[][] Addresses { get; protected set; }

        /// <summary>
        /// Holds the entries from all groups whose address is a component, in group order.
        /// </summary>
        public MenuHelperAspectToken[] FlattenedAddresses { get; protected set; }

        protected void ShowDevice(IEnumerable<Address> addresses)
        {
            Addresses = SaveStub(addresses).ToArray();
            FlattenedAddresses = Addresses.SelectMany(x => x).Where(x => x.Address.IsComponent).ToArray();
            SearchComponent.cancelCount.TraceEvent(TraceEventType.Verbose, 0,
                "Got {0} routable addresses ({1} flattened)", Addresses.Length, FlattenedAddresses.Length);
        }

        MenuHelperAspectToken ResolveAddress(Address address)
        {
            // With no redirected domain, the resolved address falls back to Address.FullyMasked,
            // while Result is still computed from the original address.
            Domain redirectedDomain = UncheckRegistry.Redirector.GetRedirectedDomain(address);
            Address domainAddress = redirectedDomain != null ? redirectedDomain.Address : Address.FullyMasked;
            return new MenuHelperAspectToken { Address = domainAddress, Result = ExitXmlFile(address) };
        }

        protected abstract PackageSetAspectToken ExitXmlFile(Address address);

        static bool IsBelowAddressQualification(Address address)
        {
            // Compares the numeric value of QualifiedTo with 4.
            return (int)address.QualifiedTo < 4;
        }

        MenuHelperAspectToken ResolveDomain(Domain domain)
        {
            return ResolveAddress(domain.Address);
        }
    }
}
