/*
 * Declares named integer constants: the first fourteen members take implicit values 0 through 13,
 * and the rest carry explicit, non-contiguous values.
 */
namespace RouterCard
{
    enum ActivityContextActivityService
    {
        categoryHeader,
        containerInstance,
        logCount,
        versionAvailable,
        managerList,
        dataInitialized,
        currentFilter,
        optionsInstance,
        propStoreCollection,
        rootWindow,
        timerCollection,
        valuesCount,
        generatorHandle,
        userDataCount,
        /// <summary>
        /// From here on values are explicit, so adding a member above this line renumbers only the
        /// implicit ones.
        /// </summary>
        dataCollection = 20,
        childFilter = 30,
        previousNode = 95,
        lastLock = 110,
        outputCache = 189,
        colorCollection = 190,
        cancel = 510,
        previousGenerator = 830
    }
}
