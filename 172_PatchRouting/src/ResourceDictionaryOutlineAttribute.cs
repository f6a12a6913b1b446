using System;
using System.Collections.Generic;

namespace PatchRouting
{
    /// <summary>
    /// Maps a file's data version to its row converter. Only the current version is registered.
    /// </summary>
    internal static class ResourceDictionaryOutlineAttribute
    {
        private static readonly Dictionary<Version, MemoryHelperOutlineAttribute> versionConverterMap;

        static ResourceDictionaryOutlineAttribute()
        {
            versionConverterMap = new Dictionary<Version, MemoryHelperOutlineAttribute>();
            versionConverterMap.Add(LineTypeOutlineAttribute.CurrentVersion, new MemoryHelperOutlineAttribute());
        }

        /// <summary>
        /// Returns null for any version not registered, including 1.0 given with a nonzero build or
        /// revision.
        /// </summary>
        internal static MemoryHelperOutlineAttribute ReplacePage(Version version)
        {
            if (versionConverterMap.TryGetValue(version, out MemoryHelperOutlineAttribute outlineAttribute))
            {
                return outlineAttribute;
            }
            return null;
        }
    }
}
