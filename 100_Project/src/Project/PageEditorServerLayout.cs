/*
 * Declares an enumeration of four named values, numbered zero to three.
 */
using PRIRORA.ProjectLib;

namespace Project
{    
    public enum PageEditorServerLayout
    {
        nextPropStore,
        syncObjectCache,
        activeManager,
        wrapperDisposed,
    }
}
