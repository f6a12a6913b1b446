/*
 * Keeps a local cache of domains that were fetched from a remote query service, and keeps that
 * cache in step with change events. Lookups by address return the cached domain, or else load the
 * closest unknown ancestor through the client stub, resolve its global tag references, add it to
 * the cache, and look the address up again. Event handlers subscribed in the constructor load
 * newly registered networks, drop removed addresses, and apply name, status, tag and aliasing
 * changes to cached domains. Every cache read or write locks the cache object itself. Resetting
 * removes the cached hosts before the base reset runs.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.RemotingFramework;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Remote;
using PRIRORA.SolraLor.Remote.Domains;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Tagging;
using System.ServiceModel;
using PRIRORA.UtilsLib;

namespace SolraLor.Remote
{
    using Domains = PRIRORA.SolraLor.Domains;

    /// <summary>Provides a client.</summary>
    public sealed class LineTokenRegistryTree : ConditionAttributeRegistryTree<INetQueryService>
    {
        /// <summary>
        /// The cache of loaded domains, and also the lock object that every access to it takes.
        /// </summary>
        private readonly DomainDatabase urlList = new DomainDatabase();
        /// <summary>
        /// The tag lookup taken from parentVersion, used to resolve tag references when a domain is
        /// loaded and to apply tag changes later.
        /// </summary>
        private readonly ILooksUpGlobalTags cancelInitialized;
        /// <summary>Initializes a new instance of the <see cref="LineTokenRegistryTree"/> class.</summary>
        /// <param name="urlList">The <see cref="DomainAttributeStubLoader{INetQueryService}"/> used to connect to a server.</param>
        /// <param name="cancelInitialized">The <see cref="TeltanexInfoRegistryTree"/>.</param>
        /// <param name="parentVersion">The <see cref="TeltanexDesignerRegistryTree"/>.</param>
        public LineTokenRegistryTree(DomainAttributeStubLoader<INetQueryService> urlList, TeltanexInfoRegistryTree cancelInitialized, TeltanexDesignerRegistryTree parentVersion)
            : base(urlList, cancelInitialized)
        {
            // The parameter cancelInitialized hides this field, so the event subscriptions below
            // go to the constructor argument and not to the tag lookup stored here.
            this.cancelInitialized = parentVersion.ProcessSolution();
            cancelInitialized.urlList += CheckMenuItem;
            cancelInitialized.cancelInitialized += HideMethod;
            cancelInitialized.parentVersion += ExtractBuilder;
            cancelInitialized.childUrl += DisposeDirectory;
            cancelInitialized.userDataID += ProcessNetwork;
            cancelInitialized.keywordsCount += QuoteDisk;
        }
        /// <summary>Gets a <see cref="Domains.Domain"/> for a specified <see cref="Address"/>.</summary>
        /// <param name="urlList">The <see cref="Address"/>.</param>
        /// <returns>The <see cref="Domains.Domain"/> or <c>null</c>.</returns>
        public Domains.Domain DisconnectDialog(Address urlList)
        {
            // The whole lookup, including any remote load, runs under the lock, so two callers
            // asking for the same missing address see one load, and event handlers wait meanwhile.
            lock (this.urlList)
            {
                return LoadWindow(urlList);
            }
        }
        /// <summary>Gets all <see cref="Domains.Domain"/>s for a collection of <see cref="Address"/>s.</summary>
        /// <param name="urlList">The <see cref="Address"/>s.</param>
        /// <returns>The <see cref="Domains.Domain"/>s for each of the <see cref="Address"/>s.</returns>
        public Dictionary<Address, Domains.Domain> SortForm(IEnumerable<Address> urlList)
        {
            // Duplicates are removed first because ToDictionary throws on a repeated key; the
            // caller's sequence is also enumerated before the lock is taken.
            Address[] l = urlList.Distinct().ToArray();
            lock (this.urlList)
            {
                return l.ToDictionary(x => x, LoadWindow);
            }
        }
        private Domains.Domain LoadWindow(Address urlList)
        {
            // A cached hit returns at once; a null from the cache falls through to a remote load.
            return this.urlList.Get(urlList) ?? QuoteSymbol(urlList);
        }
        private Domains.Domain QuoteSymbol(Address urlList)
        {
            // The remote load fetches this ancestor rather than the requested address, and the
            // requested address is then read back from the cache.
            Address l = this.urlList.GetClosestUnknownAncestor(urlList);
            // A fully masked ancestor leaves nothing to fetch, so the result is null.
            if (l.IsFullyMasked)
            {
                return null;
            }
            if (!RebuildImage(l))
            {
                return null;
            }
            // This can still be null if the loaded domain does not cover the requested address.
            return this.urlList.Get(urlList);
        }
        private bool RebuildImage(Address urlList)
        {
            Domains.Domain l;
            // The stub runs the query against the remote service; a missing domain comes back as
            // null.
            l = SplitStub.ConnectWindow(p => WindowDesignerRegistryTree.ConnectWindow(p, urlList));
            if (l is null)
            {
                return false;
            }
            // Tag references are resolved before the domain enters the cache, so no cached domain
            // has unresolved tags.
            ResolveDockingPane(l);
            // The result of Add becomes this method's result; QuoteSymbol returns null when it is
            // false.
            return this.urlList.Add(l);
        }
        private void ResolveDockingPane(Domains.Domain urlList)
        {
            cancelInitialized.ResolveReferences(urlList.ExtractAllGlobalTagReferences());
        }
        /// <summary>Resets the object to its default state.</summary>
        protected override void NavigateSolution()
        {
            // The finally block makes sure the base reset still runs if removing hosts throws.
            try
            {
                lock (this.urlList)
                {
                    // The hosts are copied to an array first because Remove changes the collection
                    // that is being walked.
                    foreach (Host l in urlList.SubDomains.OfType<Host>().ToArray())
                    {
                        this.urlList.Remove(l.Address);
                    }
                }
            }
            finally
            {
                base.NavigateSolution();
            }
        }

#pragma warning disable CC0091
#pragma warning disable IDE0060
        /// <summary>Loads the closest unknown ancestor domain of a registered network address.</summary>
        /// <param name="urlList">The event source.</param>
        /// <param name="cancelInitialized">The event args.</param>
        private void CheckMenuItem(object urlList, RegistrationEventArgs<Address> cancelInitialized)
        {
            Address l = cancelInitialized.Item;
            // Fully masked and host addresses are skipped, so only network-level registrations
            // start a load.
            if (l == Address.FullyMasked)
            {
                return;
            }
            if (l.IsHostID)
            {
                return;
            }
            Address m;
            lock (this.urlList)
            {
                m = this.urlList.GetClosestUnknownAncestor(l);
                // This relies on the enum order: only ancestors qualified to IPNetwork or finer
                // are loaded, and the result of the load is ignored.
                if (m.QualifiedTo >= IPAddress.QualifiedAddressTypes.IPNetwork)
                {
                    RebuildImage(m);
                }
            }
        }
        private void HideMethod(object urlList, RegistrationEventArgs<Address> cancelInitialized)
        {
            lock (this.urlList)
            {
                // Removes the address named by the event from the cache.
                this.urlList.Remove(cancelInitialized.Item);
            }
        }
        private void ExtractBuilder(object urlList, NameChangedEventArgs<Address> cancelInitialized)
        {
            Domains.Domain l;
            lock (this.urlList)
            {
                // The lookup holds the lock, but the rename happens after it is released; a domain
                // that is not cached is not changed.
                l = this.urlList.Get(cancelInitialized.Id);
            }
            if (!(l is null))
            {
                l.Name = cancelInitialized.NewName;
            }
        }
        private void DisposeDirectory(object urlList, NetworkStatusEventArgs<Address> cancelInitialized)
        {
            Domains.Domain l;
            lock (this.urlList)
            {
                l = this.urlList.Get(cancelInitialized.Id);
            }
            if (!(l is null))
            {
                // A status change for an address that is not cached is dropped; a later load
                // fetches the current state.
                l.NetStatus = cancelInitialized.Status;
            }
        }
        private void ProcessNetwork(object urlList, TagsEventArgs<Address> cancelInitialized)
        {
            Domains.Domain l;
            lock (this.urlList)
            {
                l = this.urlList.Get(cancelInitialized.Id);
            }
            if (!(l is null))
            {
                // New tags are applied through the stored tag lookup, as on load.
                TreeNodeManagerRegistryTree.TestStream(this.cancelInitialized, l, cancelInitialized.Tags);
            }
        }
        private void QuoteDisk(object urlList, AliasingConfigurationEventArgs cancelInitialized)
        {
            AliasingConfiguration l = cancelInitialized.AliasingConfiguration;
            Domains.Domain m;
            lock (this.urlList)
            {
                // The aliasing configuration is matched to a cached domain by its Subject address.
                m = this.urlList.Get(l.Subject);
            }
            if (!(m is null))
            {
                m.UpdateAliasingConfiguration(l);
            }
        }
#pragma warning restore IDE0060
#pragma warning restore CC0091
    }
}
