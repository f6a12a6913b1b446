/*
 * Four bit flags, each its own power of two.
 */
namespace PRIRORA.IODevice
{
    using System;

    /// <summary>
    /// [Flags] lets values combine by OR, e.g. nextPropStore | activeManager gives 5.
    /// </summary>
    [Flags]
    public enum MemoryProviderServerLayout
    {
        nextPropStore = 1,
        syncObjectCache = 2,
        activeManager = 4,
        wrapperDisposed = 8
    }
}
