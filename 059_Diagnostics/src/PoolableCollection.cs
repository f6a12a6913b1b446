/*
 * Base for pooled collections that holds one collection created with the instance, exposed to
 * subclasses as items. Reset empties it for reuse; subclasses implement Free.
 */
using System.Collections.Generic;
using PRIRORA.UtilsLib.MemoryPool;

namespace PRIRORA.Diagnostics
{
	internal abstract class PoolableCollection<TCollection,TItem> : IMemoryPoolable where TCollection : ICollection<TItem>, new()
	{
		protected readonly TCollection items = new TCollection();

		protected PoolableCollection()
		{
		}

		public void Reset()
		{
			TCollection collection = items;
			collection.Clear();
		}

		public abstract void Free();
	}
}
