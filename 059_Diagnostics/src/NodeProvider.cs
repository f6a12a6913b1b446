/*
 * Abstract base for types that own one collection of items, built in the constructor; Reset
 * empties it, and each subclass defines Free.
 */
using App=Utils.ProcessConverterStubLoader;

namespace PRIRORA.Diagnostics
{
	using System.Collections.Generic;

	abstract class NodeProvider<TCollectionType, TItemType> : App
		where TCollectionType : ICollection<TItemType>, new()
	{
		protected readonly TCollectionType items;

		protected NodeProvider()
		{
			// The new() constraint lets the base build the collection itself, so items is set
			// before any subclass constructor body runs.
			items = new TCollectionType();
		}

		public void Reset()
		{
			TCollectionType localItems = items;
			localItems.Clear();
		}

		public abstract void Free();
	}
}
