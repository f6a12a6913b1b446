/*
 * Declares an enumeration of four named values, numbered zero to three.
 */
using PRIRORA.ProjectLib;

namespace Project
{
    public enum AssistantInvokerServerLayout
    {
        nextPropStore,
        syncObjectCache,
        activeManager,
        wrapperDisposed,
    }
}
