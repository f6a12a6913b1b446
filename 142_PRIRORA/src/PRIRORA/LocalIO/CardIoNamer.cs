/*
 * Assigns display names to a collection's IOs: GetNames yields IOPerCard names for each entry of
 * Constants.IOCardNamePrefixes from the subclass's GetIoName, and ApplyNames writes them onto the
 * IOs in order.
 */
using PRIRORA.IODevice;
using PRIRORA.SolraLor.Domains;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.LocalIO
{
	internal abstract class CardIoNamer
	{
		private int ioPerCard;

		private int componentsPerIO;

		public int IOPerCard
		{
			get
			{
				return this.ioPerCard;
			}
			set
			{
				this.ioPerCard = value;
			}
		}

		public int ComponentsPerIO
		{
			get
			{
				return this.componentsPerIO;
			}
			set
			{
				this.componentsPerIO = value;
			}
		}

		protected CardIoNamer()
		{
		}

		public void ApplyNames(DeviceIOCollection collection, bool includePrefix)
		{
			string[] names = this.GetNames(includePrefix).ToArray<string>();
			// Inputs and outputs are each zipped from the first name, so input n and output n
			// share a name, and any IOs beyond the names are left untouched.
			foreach (var current in new IEnumerable<DeviceIO>[]
			{
				collection.Inputs,
				collection.Outputs
			}.Select(deviceIOs => deviceIOs.Select(deviceIO => deviceIO.NetIO)).SelectMany(ios => ios.Zip(names, (io, name) => new { io, name })))
			{
				current.io.Name = current.name;
			}
		}

		public IEnumerable<string> GetNames(bool includePrefix)
		{
			// Indices run on across cards: with 4 per card, the second prefix gets indices 4 to 7.
			return Constants.IOCardNamePrefixes.SelectMany((prefix, cardIndex) =>
				Enumerable.Range(cardIndex * this.IOPerCard, this.IOPerCard)
					.Select(index => this.GetIoName(index))
					.Select(name =>
					{
						if (!includePrefix)
						{
							return name;
						}
						return prefix + name;
					}));
		}

		protected abstract string GetIoName(int index);
	}
}
