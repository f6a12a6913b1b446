/*
 * Build throws NotSupportedException here, so UnregisterEditor called through this type fails
 * before any attribute is applied.
 */
using System;

namespace PRIRORA.IODevice
{
    internal abstract class BitmapTreeRegistryTree : ComponentTokenRegistryTree
    {
        protected override LineSiteRegistryTree Build(RegistryDictionaryRegistryTree context, object[] behaviours)
        {
            throw new NotSupportedException();
        }
    }
}
