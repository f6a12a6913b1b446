/*
 * Declares an enumeration of three named values, numbered zero to two.
 */
namespace Project
{
    public enum StubFactoryServerLayout
    {
        nextPropStore,
        syncObjectCache,
        activeManager,
    }
}
