/*
 * Base for the per-device name generators. Subclasses map an IO index to a name, and the base
 * spreads those names over the cards, one block of IOPerCard indices per card prefix, optionally
 * prepending the prefix. It then writes the names onto a collection's IOs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;

namespace PRIRORA.LocalIO
{
	internal abstract class IONameGenerator
	{
		private int ioPerCard;
		private int componentsPerIO;

		protected IONameGenerator()
		{
		}

		protected abstract string GetName(int ioIndex);

		public int IOPerCard
        {
            get
            {
                return ioPerCard;
            }
            set
            {
                ioPerCard = value;
            }
        }

		public int ComponentsPerIO
        {
            get
            {
                return componentsPerIO;
            }
            set
            {
                componentsPerIO = value;
            }
        }

		public void ApplyNames(DeviceIOCollection collection, bool withPrefix)
		{
			string[] names = GetNames(withPrefix).ToArray();

			// Inputs and outputs are each zipped from the start of the same name list, so the nth
			// input and nth output get the same name, and any IOs beyond the list keep their
			// names.
			foreach(var entry in new IEnumerable<DeviceIO>[] { collection.Inputs, collection.Outputs }
				.Select((IEnumerable<DeviceIO> deviceIOs) => deviceIOs.Select((DeviceIO deviceIO) => deviceIO.NetIO))
				.SelectMany(
					(IEnumerable<Io> ios) => ios.Zip(
						names,
						(Io io, string name) => new { io, name })
					)
				)
			{
				entry.io.Name = entry.name;
			}
		}

		public IEnumerable<string> GetNames(bool withPrefix)
		{
			// With IOPerCard 4, the card at position 1 covers indices 4 to 7.
			return Constants.IOCardNamePrefixes
				.SelectMany(
					(string prefix, int cardIndex) => Enumerable.Range(cardIndex * IOPerCard, IOPerCard)
						.Select(GetName)
						.Select((string name) => withPrefix ? prefix + name : name));
		}
	}
}
