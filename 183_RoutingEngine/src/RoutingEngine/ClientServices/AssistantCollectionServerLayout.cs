using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.UtilsLib;

namespace RoutingEngine.ClientServices
{
    /// <summary>
    /// A domain unregistration batch processor that processes domain unregistrations in a batch-based manner.
    /// </summary>
    internal sealed class AssistantCollectionServerLayout : LineServiceServerLayout<AssistantCollectionServerLayout.DiskLayoutServerLayout>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AssistantCollectionServerLayout"/>
        /// class for the specified session.
        /// </summary>
        /// <param name="session">The session whose routing results are refreshed.</param>
        public AssistantCollectionServerLayout(AddinTokenServerLayout session) : base(session)
        {
        }

        /// <summary>
        /// Handles the batch by refreshing the routing query results of the
        /// affected addresses and their domains.
        /// </summary>
        /// <param name="items">An array of
        /// <see cref="AssistantCollectionServerLayout.DiskLayoutServerLayout"/>
        /// objects describing the unregistered addresses.</param>
        protected override void JoinContext(DiskLayoutServerLayout[] items)
        {
            // Start and Stop events bracket every batch, including the early returns below,
            // because the Stop trace sits in the finally block.
            syncObjectList.TraceEvent(TraceEventType.Start,
                0,
                "DomainUnregistrationBatchProcessor.Process(count: {0})",
                items.Length);
            try
            {
                // The resolver holds the domain service so that items.Select can take its Resolve
                // method as a method group.
                DomainResolver resolver;
                resolver = new DomainResolver();

                ActivityServiceServerLayout addressService;
                // Without an address service nothing can be refreshed, so the whole batch is
                // dropped silently.
                addressService = Session.AttachImage;
                if (addressService == null)
                    return;

                RoutingQueryResult[] addressResults;
                // Each unregistered address can map to several routing results. Distinct keeps a
                // result shared by two addresses from being refreshed twice.
                addressResults = ToolboxOptionsServerLayout.LoadPage(items.Select(delegate(DiskLayoutServerLayout item)
                    {
                        return item.Address;
                    }).SelectMany((Address address)
                        => addressService.AttachCommand(address))).Distinct().ToArray();

                // The domain service is fetched only after the address results are built. If it is
                // null, the address results already gathered are never refreshed.
                resolver.domainService = Session.RemoveDevice();
                if (ReferenceEquals(resolver.domainService,
                    null))
                    return;

                IEnumerable<Domain> domains;
                // One domain can own several of the unregistered addresses, so Distinct keeps each
                // domain to a single lookup.
                domains = ToolboxOptionsServerLayout.LoadPage(items.Select(resolver.Resolve)).Distinct();

                RoutingQueryResult[] domainResults;
                // Domain results are not passed through Distinct, unlike the address results, so
                // one result may appear more than once.
                domainResults = domains.Select(delegate(Domain domain)
                {
                    return domain.Address;
                }).SelectMany((Address address)
                        => resolver.domainService.AttachCommand(address)).ToArray();

                // Both information traces carry the registration wording and report their own
                // result count: first the address count, then the domain count.
                syncObjectList.TraceEvent(TraceEventType.Information,
                    0,
                    "DomainRegistrationBatchProcessor.Process(count: {0}) refreshed {1}",
                    items.Length,
                    addressResults.Length);
                // Empty result arrays are skipped so the session is called only when there is
                // something to refresh.
                if (addressResults.Length > 0)
                    Session.EnableActivity(addressResults,
                        resolver.domainService.UnregisterGroup);

                syncObjectList.TraceEvent(TraceEventType.Information,
                    0,
                    "DomainRegistrationBatchProcessor.Process(count: {0}) refreshed {1}",
                    items.Length,
                    domainResults.Length);
                if (domainResults.Length > 0)
                    Session.DisconnectForm(domainResults,
                        resolver.domainService.UnregisterGroup);
            }
            finally
            {
                syncObjectList.TraceEvent(TraceEventType.Stop,
                    0,
                    "DomainUnregistrationBatchProcessor.Process(count: {0})",
                    items.Length);
            }
        }

        /// <summary>
        /// Describes an unregistered address.
        /// </summary>
        public struct DiskLayoutServerLayout
        {
            /// <summary>
            /// Gets or sets the unregistered address.
            /// </summary>
            /// <value>
            /// The unregistered address.
            /// </value>
            public Address Address { get; set; }
        }

        /// <summary>
        /// Resolves the domain of an unregistered address.
        /// </summary>
        private sealed class DomainResolver
        {
            /// <summary>
            /// This must be assigned before Resolve is called; Resolve reads it without a null
            /// check.
            /// </summary>
            public ActivityServiceServerLayout domainService;

            /// <summary>
            /// Resolves the domain of the specified item's address.
            /// </summary>
            /// <param name="item">The item containing the address.
            /// </param>
            /// <returns>
            /// The domain of the address.
            /// </returns>
            public Domain Resolve(
                DiskLayoutServerLayout item)
            {
                return domainService.ConnectMenuItem(item.Address);
            }
        }
    }
}
