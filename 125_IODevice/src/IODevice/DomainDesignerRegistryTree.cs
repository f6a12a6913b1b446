/*
 * Fixes the native value type of MemoryEditorRegistryTree to ushort, leaving only the formatted
 * type open.
 */
namespace PRIRORA.IODevice
{
    public abstract class DomainDesignerRegistryTree<TFormatted> : MemoryEditorRegistryTree<ushort, TFormatted>
    {
        protected internal DomainDesignerRegistryTree(DialogTokenRegistryTree host)
            : base(host)
        {
        }
    }
}
