/*
 * Maps a 16-bit native word to a Boolean parameter. Any nonzero word reads as true, and writes
 * store 1 for true and 0 for false. Both conversions always succeed, and equality is plain Boolean
 * comparison.
 */
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.NetworkTypes.IODevice.Converters;
using System;

namespace PRIRORA.IOCard
{
    public abstract class ActionDictionaryRegistryTree : DomainDesignerRegistryTree<Boolean>
    {
        protected ActionDictionaryRegistryTree(DialogTokenRegistryTree urlList) : base(urlList) { }
        public override Boolean ConvertNativeValueToFormattedValue(UInt16 nativeValue, out Boolean formattedValue)
        {
            formattedValue = (nativeValue != 0);
            return true;
        }
        public override Boolean ConvertFormattedValueToNativeValue(Boolean formattedValue, out UInt16 nativeValue)
        {
            nativeValue = (UInt16)(formattedValue ? 1 : 0);
            return true;
        }
        protected sealed override Boolean AreConsideredEqual(Boolean first, Boolean second)
        {
            return first == second;
        }
        protected sealed override Boolean SetValue(String paramValue)
        {
            Boolean b;
            // Text is accepted only if Boolean.TryParse succeeds, so "True" or "false" works but
            // "1" does not. On a parse failure the method returns false without calling
            // RequestSet.
            return Boolean.TryParse(paramValue, out b) && RequestSet(b);
        }
        public sealed override String AcceptedValues
        {
            get { return VectorTreeRegistryTree.urlList; }
        }
    }
}
