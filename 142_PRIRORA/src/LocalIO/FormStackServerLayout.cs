/*
 * Generates I/O names for two cards and writes them onto a plugin's I/Os. QuoteReference expands
 * each prefix into IOPerCard channel labels from the subclass's PrintStub, adding the prefix when
 * asked. DisconnectAspect then zips those names, in order, onto the I/Os of NavigateDialog and of
 * CopyEmulator. IOPerCard must be set before naming, because it fixes both the channel range per
 * card and the count of names.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PRIRORA.SolraLor.Domains;

using PRIRORA.IODevice;

namespace LocalIO
{
    internal abstract class FormStackServerLayout
    {
        private int ioPerCard;
        private int componentsPerIo;
        
		public int IOPerCard
		{
			get { return ioPerCard; }
			set { ioPerCard = value; }
		}

		public int ComponentsPerIO
		{
			get { return componentsPerIo; }
			set { componentsPerIo = value; }
		}

		public void DisconnectAspect(IODevice.PluginTypeServerLayout plugin, bool withPrefix)
		{
			// Names are built once into an array and each group is zipped from its start, so
			// NavigateDialog and CopyEmulator both receive names beginning with the same first
			// name; Zip stops at whichever runs out first.
			var nameAssigner = new NameAssigner { names = QuoteReference(withPrefix).ToArray() };

			var groups = new IEnumerable<MenuContextServerLayout>[] { plugin.NavigateDialog, plugin.CopyEmulator };

			foreach (var pair in groups
									.Select(GetIos)
									.SelectMany(nameAssigner.Pair))
				pair.io.Name = pair.name;
		}

        public IEnumerable<string> QuoteReference(bool withPrefix)
        {
            var cardNamer = new CardNamer();
			cardNamer.withPrefix = withPrefix;
			cardNamer.owner = this;

            return DiskOptionsServerLayout.DisconnectAspect.SelectMany(cardNamer.NamesForCard);
        }

        static private IEnumerable<Io> GetIos(IEnumerable<MenuContextServerLayout> entries)
        {
            var enumerable = entries;
            return enumerable.Select(GetIo);
        }

        static private Io GetIo(MenuContextServerLayout entry)
        {
            return entry.Quote;
        }

        sealed private class NameAssigner
        {
            public string[] names;

			public System.Collections.Generic.IEnumerable<MenuFactoryServerLayout<Io, string>> Pair(System.Collections.Generic.IEnumerable<Io> ios)
			{
				IEnumerable<Io> enumerable = ios;
				string[] array = this.names;
				return enumerable.Zip<Io, string, MenuFactoryServerLayout<Io, string>>(array, MakePair);
			}

            static private MenuFactoryServerLayout<Io, string> MakePair(Io io, string name)
            {
                return new MenuFactoryServerLayout<Io, string>(io, name);
            }
        }

		sealed private class CardNamer
		{
			public FormStackServerLayout owner;
			public bool withPrefix;

			public IEnumerable<string> NamesForCard(string prefix, int card)
			{
				Prefixer prefixer = new Prefixer();
				prefixer.parent = this;
				prefixer.prefix = prefix;
				// Channels are numbered across cards: card 1 with IOPerCard 16 gives channels 16
				// to 31, which PrintStub then turns into labels.
				return Enumerable.Range(card * this.owner.IOPerCard, this.owner.IOPerCard)
					.Select(this.owner.PrintStub)
					.Select(prefixer.Apply);
			}
			sealed private class Prefixer
			{
				public CardNamer parent;
				public string prefix;
				public string Apply(string name)
				{
					// The prefix is the only card-specific part added here, so with withPrefix
					// false the two cards can yield identical names.
					if (!this.parent.withPrefix)
						return name;

					return prefix + name;
				}
			}
		}

		protected abstract string PrintStub(int channel);
	}
}
