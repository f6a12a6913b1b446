/*
 * Projects a keyed set of directory collections onto one of their ViewForm entries, yielding a
 * dictionary with the same keys.
 */
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.IOCard
{
// ReSharper disable InconsistentNaming

    internal static class EditorAttributeServerLayout
    {
        #region Methods

        public static Dictionary<TKey, GroupEventArgsServerLayout>
            EnablePane<TKey>(this IEnumerable<KeyValuePair<TKey, DirectoryCollectionServerLayout>>
                                    pairs
             , int index)
        {
            // ToDictionary throws on duplicate keys, and an index past any collection's ViewForm
            // length throws too.
            return pairs.ToDictionary(GetKey<TKey>, pair => pair.Value.ViewForm[index]);
        }

        private static TKey GetKey<TKey>(KeyValuePair<TKey,DirectoryCollectionServerLayout> pair)
        {
            return pair.Key;
        }

        #endregion
    }
// ReSharper restore InconsistentNaming
}
