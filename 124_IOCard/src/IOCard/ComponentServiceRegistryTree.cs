/*
 * Inverts the inherited Boolean mapping: a native 0 reads as true and any nonzero word reads as
 * false. Writes store 0 for true and 1 for false, and everything else stays as inherited.
 */
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using System;

namespace PRIRORA.IOCard
{
    internal abstract class ComponentServiceRegistryTree : ActionDictionaryRegistryTree
    {
        protected ComponentServiceRegistryTree(DialogTokenRegistryTree urlList) : base(urlList) { }
        public override Boolean ConvertNativeValueToFormattedValue(UInt16 nativeValue, out Boolean formattedValue)
        {
            formattedValue = (nativeValue == 0);
            return true;
        }
        public override Boolean ConvertFormattedValueToNativeValue(Boolean formattedValue, out UInt16 nativeValue)
        {
            nativeValue = (UInt16)(formattedValue ? 0 : 1);
            return true;
        }
    }
}
