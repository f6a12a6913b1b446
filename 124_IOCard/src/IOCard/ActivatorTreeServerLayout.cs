/*
 * Builds a lookup from five fixed keys to memory objects created on one card layout. Each table
 * entry pairs a ToolboxServerLayout value, a DomainInfoServerLayout key and a flag.
 * GenerateDockingPane wraps the card in a small loader and walks the static table. For each entry
 * it calls TestDrive on the card with the key's string form, the toolbox value, the flag and
 * false, and stores the result under that key.
 */
namespace PRIRORA.IOCard
{
    using PRIRORA.IODevice;
    using PRIRORA.IODevice.Memory;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Immutable triple; its fields are set only through the private constructor.
    /// </summary>
    internal struct ActivatorTreeServerLayout
    {
        private readonly ToolboxServerLayout nextPropStore;
        private readonly DomainInfoServerLayout syncObjectCache;
        private readonly bool activeManager;
        private ActivatorTreeServerLayout(ToolboxServerLayout nextPropStore, DomainInfoServerLayout syncObjectCache, bool activeManager)
        {
            // Assigning a default instance first zeroes every field, so the struct is fully
            // assigned before the three explicit stores.
            this = new ActivatorTreeServerLayout();
            this.nextPropStore = nextPropStore;
            this.syncObjectCache = syncObjectCache;
            this.activeManager = activeManager;
        }

        public ToolboxServerLayout DisconnectAspect
        {
            get
            {
                return this.nextPropStore;
            }
        }

        public DomainInfoServerLayout QuoteReference
        {
            get
            {
                return this.syncObjectCache;
            }
        }

        public bool UncheckMethod
        {
            get
            {
                return this.activeManager;
            }
        }

        /// <summary>
        /// The fixed table of five entries, each with the flag false. The keys must be distinct,
        /// because ToDictionary throws on a duplicate key.
        /// </summary>
        private static readonly ActivatorTreeServerLayout[] wrapperDisposed = new ActivatorTreeServerLayout[] { new ActivatorTreeServerLayout(ToolboxServerLayout.wrapperDisposed, DomainInfoServerLayout.PhantomPower, false), new ActivatorTreeServerLayout(ToolboxServerLayout.firstName, DomainInfoServerLayout.Attention, false), new ActivatorTreeServerLayout(ToolboxServerLayout.filterInitialized, DomainInfoServerLayout.Pad, false), new ActivatorTreeServerLayout(ToolboxServerLayout.timerInstance, DomainInfoServerLayout.HpfIn, false), new ActivatorTreeServerLayout(ToolboxServerLayout.firstKeywords, DomainInfoServerLayout.Limiter, false) };

        /// <summary>
        /// Holds the card so that LoadPage can be passed as a delegate bound to it.
        /// </summary>
        private sealed class StreamSerializerServerLayout
        {
            public TextFileTokenServerLayout nextPropStore;

            public DirectoryCollectionServerLayout LoadPage(ActivatorTreeServerLayout nextPropStore)
            {
                return this.nextPropStore.TestDrive(nextPropStore.QuoteReference.ToString(), nextPropStore.DisconnectAspect, nextPropStore.UncheckMethod, false);
            }
        }

        public static Dictionary<DomainInfoServerLayout, DirectoryCollectionServerLayout> GenerateDockingPane(TextFileTokenServerLayout nextPropStore)
        {
            StreamSerializerServerLayout loader = new StreamSerializerServerLayout();
            loader.nextPropStore = nextPropStore;
            // TestDrive runs once per entry, in table order, while the dictionary is being built.
            return wrapperDisposed.ToDictionary<ActivatorTreeServerLayout, DomainInfoServerLayout, DirectoryCollectionServerLayout>((ActivatorTreeServerLayout entry) => entry.QuoteReference, new Func<ActivatorTreeServerLayout, DirectoryCollectionServerLayout>(loader.LoadPage));
        }
    }
}
