using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// An array of addresses, whose elements are validated as a group,
    /// corresponding either to the source or to the dest of a routing operation.
    /// </summary>
    internal abstract class AssemblyDictionaryOutlineAttribute
    {
        private PageCollectionOutlineAttribute[][] addressGroups;
        private PageCollectionOutlineAttribute[] flattenedAddresses;

        protected AssemblyDictionaryOutlineAttribute(IEnumerable<PageCollectionOutlineAttribute[]> addresses)
        {
            // Materialising here forces the lazy validation to run exactly once, at construction.
            Addresses = addresses.ToArray();
            // Keeps only component-level entries, so an entry whose address was not resolved to a
            // component drops out of the pairing and can shift which source is matched to which
            // dest.
            FlattenedAddresses = Addresses.SelectMany(g => g).Where(p => p.Address.IsComponent).ToArray();
        }

        public PageCollectionOutlineAttribute[][] Addresses
        {
            get { return addressGroups; }
            private set { addressGroups = value; }
        }

        public PageCollectionOutlineAttribute[] FlattenedAddresses
        {
            get { return flattenedAddresses; }
            private set { flattenedAddresses = value; }
        }
    }
}
