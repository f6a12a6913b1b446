/*
 * Declares an enumeration of five named values, numbered zero to four.
 */
namespace Project
{
    public enum DriveFactoryServerLayout
    {
        nextPropStore,
        syncObjectCache,
        activeManager,
        wrapperDisposed,
        firstName,
    }
}
