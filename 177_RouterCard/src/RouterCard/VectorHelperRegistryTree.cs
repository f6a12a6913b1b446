/*
 * Word offsets into the router card memory layout; GroupStreamRegistryTree compares its current
 * offset against these values to decide which field or section comes next.
 */
namespace RouterCard
{
    internal enum VectorHelperRegistryTree : int
    {
        urlList = 0,
        cancelInitialized = 1,
        parentVersion = 2,
        childUrl = 3,
        userDataID = 4,
        categoryID = 5,
        keywordsCount = 6,
        queryCache = 7,
        containerCollection = 8,
        categoryEnabled = 9,
        lineList = 10,
        namesLength = 11,
        userDataInitialized = 12,
        variableCollection = 13,
        /// <summary>
        /// Header fields end at 13, and offsets 13 to 19 are skipped to reach this start of the
        /// name block.
        /// </summary>
        userDataCollection = 20,
        rootValues = 30,
        keywordsPosition = 95,
        rootWindow = 110,
        filterInitialized = 189,
        uriToken = 190,
        handlerCollection = 510,
        wrapperLength = 830,
    }
}
