/*
 * Declares an enumeration of four named values, numbered zero to three.
 */
using PRIRORA.ProjectLib;
using PRIRORA.UtilsLib;

namespace Project
{    
    public enum GroupSettingsServerLayout
    {
        nextPropStore,
        syncObjectCache,
        activeManager,
        wrapperDisposed,
    }
}
