/*
 * Builds a list of I/O names for a card layout and writes those names onto a device's I/Os.
 * LoadControl goes through the card prefixes in Constants.IOCardNamePrefixes in order. For each
 * card it asks the subclass's UnregisterEditor for a base name at each of IOPerCard consecutive
 * global indices, and it can put the card prefix in front. InsertPane pairs that list, position by
 * position, with the I/Os of the device's ProcessNetwork panes and then, separately, with the I/Os
 * of its QuoteDisk panes. IOPerCard must be set before either call, because it sets the size of
 * each card's run of indices.
 */
using PRIRORA.IODevice;
using PRIRORA.SolraLor.Domains;
using System;
using System.Collections.Generic;
using System.Linq;
namespace PRIRORA.LocalIO
{
    internal abstract class BitmapInfoRegistryTree
    {
        Int32 ioPerCard;
        Int32 componentsPerIO;

        public Int32 IOPerCard
        {
            get { return ioPerCard; }
            set { ioPerCard = value; }
        }

        public Int32 ComponentsPerIO
        {
            get { return componentsPerIO; }
            set { componentsPerIO = value; }
        }
        public void InsertPane(TemplateSerializerRegistryTree device, Boolean usePrefix)
        {
            // The names are built once so that both pane lists read the same array. Each list is
            // zipped from the first name, and Zip stops at the shorter side, so extra panes keep
            // their current names and extra names are dropped.
            var names = LoadControl(usePrefix).ToArray();
            var paneLists = new[] { device.ProcessNetwork, device.QuoteDisk };
            var zipper = new NameZipper { names = names };
            foreach (var pair in paneLists.Select(GetIos).SelectMany(zipper.Zip))
                pair.io.Name = pair.name;
        }
        public IEnumerable<String> LoadControl(Boolean usePrefix)
        {
            var cardNames = new CardNames { usePrefix = usePrefix, owner = this };
            return Constants.IOCardNamePrefixes.SelectMany(cardNames.ForCard);
        }
        protected abstract String UnregisterEditor(Int32 index);
        private sealed class NameZipper
        {
            public String[] names;
            public IEnumerable<XmlFileInfoRegistryTree<Io, String>> Zip(IEnumerable<Io> ios)
            {
                return ios.Zip(this.names, Pair);
            }
            private static XmlFileInfoRegistryTree<Io, String> Pair(Io io, String name)
            {
                return new XmlFileInfoRegistryTree<Io, String>(io, name);
            }
        }
        private sealed class CardNames
        {
            public BitmapInfoRegistryTree owner;
            public Boolean usePrefix;
            public IEnumerable<String> ForCard(String prefix, Int32 cardIndex)
            {
                var prefixApplier = new PrefixApplier { parent = this, prefix = prefix };
                // SelectMany passes each prefix's position as cardIndex. With IOPerCard 4, the
                // card at position 1 covers indices 4 through 7, so the subclass always receives
                // global indices, not positions on the card.
                return Enumerable.Range(cardIndex * this.owner.IOPerCard, this.owner.IOPerCard).Select(this.owner.UnregisterEditor).Select(prefixApplier.Apply);
            }
            private sealed class PrefixApplier
            {
                public CardNames parent;
                public String prefix;
                public String Apply(String name)
                {
                    // When usePrefix is false every card yields the same base names, so names from
                    // different cards can repeat.
                    if (!this.parent.usePrefix)
                    {
                        return name;
                    }
                    else
                    {
                        return prefix + name;
                    }
                }
            }
        }
        private static IEnumerable<Io> GetIos(IEnumerable<PaneContextRegistryTree> panes)
        {
            return panes.Select(GetIo);
        }
        private static Io GetIo(PaneContextRegistryTree pane)
        {
            return pane.DeleteProcessAndTestStream;
        }
    }
}
