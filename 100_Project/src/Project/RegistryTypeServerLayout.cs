/*
 * Declares an enumeration of two named values, numbered zero and one.
 */
using PRIRORA.ProjectLib;

namespace Project
{
    public enum RegistryTypeServerLayout
    {
        nextPropStore,
        syncObjectCache,
    }
}
