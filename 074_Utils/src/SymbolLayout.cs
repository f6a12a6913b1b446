/*
 * Nine named values; with no explicit numbers they count from zero in declared order.
 */
namespace PRIRORA.UtilsLib
{
    public enum SymbolLayout
    {
        sessionPosition,
        rootUri,
        syncObjectCache,
        optionsInitialized,
        sessionCount,
        filterCache,
        childFilter,
        nextCategory,
        optionsMap
    }
}
