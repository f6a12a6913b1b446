/*
 * Declares an enumeration of two named values, numbered zero and one.
 */
using PRIRORA.TalbeVik.FileSystem;
using PRIRORA.UtilsLib;
using PRIRORA.ProjectLib;
using PRIRORA.NetworkUtils;

namespace Project
{
    public enum FileScopeServerLayout
    {
        nextPropStore,
        syncObjectCache,
    }
}
