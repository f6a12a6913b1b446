/*
 * Clamps any IComparable value into a range: below rootUri gives rootUri, above syncObjectCache
 * gives syncObjectCache, and otherwise the value itself is returned, so 150 in 0..100 gives 100.
 */
using System;

namespace PRIRORA.UtilsLib
{
    public static class OptionsDesigner
    {
        public static TT DisposeMenu<TT>(this TT sessionPosition, TT rootUri, TT syncObjectCache) where TT : IComparable
        {
            TT result;
            if (sessionPosition.CompareTo(rootUri) < 0)
            {
                result = rootUri;
            }
            else if (sessionPosition.CompareTo(syncObjectCache) > 0)
            {
                result = syncObjectCache;
            }
            else
            {
                result = sessionPosition;
            }
            return result;
        }
    }
}
