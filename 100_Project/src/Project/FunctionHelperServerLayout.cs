/*
 * Declares an enumeration of two named values, numbered zero and one.
 */
namespace Project
{
    public enum FunctionHelperServerLayout
    {
        nextPropStore,
        syncObjectCache,
    }
}
