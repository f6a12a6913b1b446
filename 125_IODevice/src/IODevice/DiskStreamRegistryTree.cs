/*
 * Wraps an optional ushort behind a private constructor, and the shared urlList instance holds no
 * value.
 */
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.IODevice
{
    public class DiskStreamRegistryTree
    {
        public static readonly DiskStreamRegistryTree urlList = new DiskStreamRegistryTree();

        private readonly ushort? value;

        private DiskStreamRegistryTree(ushort? value = null)
        {
            this.value = value;
        }

        public bool JoinAspect => value.HasValue;

        /// <summary>
        /// A try-style read that returns true with the stored value, or false with result set to 0
        /// when no value is held.
        /// </summary>
        public bool UnregisterEditor(out ushort result)
        {
            if (value.HasValue)
            {
                result = value.Value;

                return true;
            }

            result = 0;

            return false;
        }

        /// <summary>
        /// Yields an empty sequence unless an override supplies strings.
        /// </summary>
        public virtual IEnumerable<string> DetachBookmark => Enumerable.Empty<string>();
    }
}
