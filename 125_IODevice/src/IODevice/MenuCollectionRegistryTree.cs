/*
 * Abstract base for builders that turn an I/O family profile into an array of pane contexts.
 */
using PRIRORA.UtilsLib;

using PRIRORA.SolraLor;

namespace PRIRORA.IODevice
{
    public abstract class MenuCollectionRegistryTree : OutlineContextStubLoader
    {
        public abstract PaneContextRegistryTree[] BuildDeviceIO(IoFamilyProfile ioFamilyProfile);
    }
}
