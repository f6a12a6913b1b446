/*
 * Names a set of integer codes; the first fourteen members take the values 0 through 13 in order,
 * and the rest carry explicit, non-contiguous values.
 */
namespace RouterCard
{
    internal enum PaneOptionsConditionSet
    {
        wrapperLength,
        wrapperAvailable,
        nextHandler,
        nextMessage,
        activeOutput,

        childContainer,
        currentPropStore,
        variable,
        childWindow,
        nameHeader,

        queryToken,
        windowHandle,
        parentNode,
        logCount,

        lockHeader = 20,

        idPosition = 30,

        activeCategory = 95,

        nextVariable = 110,

        fontHeader = 189,

        currentGenerator = 190,

        firstUrl = 510,

        optionsList = 830
    }
}
