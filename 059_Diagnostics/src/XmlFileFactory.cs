using System.Collections.Generic;
using PRIRORA.UtilsLib.MemoryPool;

namespace PRIRORA.Diagnostics
{
    // When trying to collect large amounts of data memory pools are of great help,
    // but be careful to clear the arrays. We do it here already, but any consumer should be
    // careful with it, too.
    internal abstract class XmlFileFactory<C, K> : IMemoryPoolable
		where C : ICollection<K>, new()
    {
        protected readonly C Items = new C();

		public abstract void Free();

        public void Reset()
        {
			// Clearing through the ICollection<K> interface lets the base class empty any
			// collection type C, so pooled instances come back without the previous consumer's
			// entries.
			ICollection<K> itemCollection = Items;
			itemCollection.Clear();
        }


    }
}
