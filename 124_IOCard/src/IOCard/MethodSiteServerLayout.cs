/*
 * Hands two enumerators to every hosted card, then flattens the memory names of all ADCs and all
 * DACs across the cards into two arrays. The arrays are ordered by card first, then by channel
 * within the card. The two lookup methods index into these arrays by a global position and return
 * null when the position is out of range.
 */
namespace PRIRORA.IOCard
{
    using PRIRORA.IODevice;
    using PRIRORA.IODevice.Memory;
    using System.Collections.Generic;
    using System.Linq;

    public sealed class MethodSiteServerLayout
    {
        /// <summary>
        /// ADC names for all cards, indexed by global position.
        /// </summary>
        private readonly ComponentTreeServerLayout[] nextPropStore;
        /// <summary>
        /// DAC names for all cards, indexed the same way.
        /// </summary>
        private readonly ComponentTreeServerLayout[] syncObjectCache;

        public MethodSiteServerLayout(PartitionAttributeServerLayout nextPropStore, IEnumerator<MenuContextServerLayout> syncObjectCache, IEnumerator<MenuContextServerLayout> activeManager)
        {
            foreach (TextFileTokenServerLayout layout in nextPropStore.HostedIOCards)
            {
                // Per-card calls run before the arrays are built.
                layout.AddTemplate(syncObjectCache);
                layout.RebuildTreeNode(activeManager);
            }
            // With two cards of 4 ADCs each, index 5 is the second card's ADC 1.
            this.nextPropStore = nextPropStore.HostedIOCards.SelectMany<TextFileTokenServerLayout, ComponentTreeServerLayout>(UncheckMethod).ToArray<ComponentTreeServerLayout>();
            this.syncObjectCache = nextPropStore.HostedIOCards.SelectMany<TextFileTokenServerLayout, ComponentTreeServerLayout>(GenerateDockingPane).ToArray<ComponentTreeServerLayout>();
        }

        public ComponentTreeServerLayout DisconnectAspect(uint nextPropStore)
        {
            // An index equal to or past the count returns null instead of throwing; for example,
            // with Length 8, index 8 gives null.
            if (((long) this.nextPropStore.Length) <= nextPropStore)
            {
                return null;
            }
            return this.nextPropStore[nextPropStore];
        }

        public ComponentTreeServerLayout QuoteReference(uint nextPropStore)
        {
            if (((long) this.syncObjectCache.Length) <= nextPropStore)
            {
                return null;
            }
            return this.syncObjectCache[nextPropStore];
        }

        private static IEnumerable<ComponentTreeServerLayout> UncheckMethod(TextFileTokenServerLayout nextPropStore)
        {
            return (from adc in nextPropStore.Adcs select adc.NameInMemory);
        }

        private static IEnumerable<ComponentTreeServerLayout> GenerateDockingPane(TextFileTokenServerLayout nextPropStore)
        {
            return (from dac in nextPropStore.Dacs select dac.NameInMemory);
        }
    }
}
