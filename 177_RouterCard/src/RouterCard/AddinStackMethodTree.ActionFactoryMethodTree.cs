/*
 * Declares named integer constants with fixed numeric values.
 */
namespace RouterCard
{
    internal enum ActionFactoryMethodTree
    {
        /// <summary>
        /// Numbered implicitly from 0, so messageCount is 13.
        /// </summary>
        outputCollection,
        childWrapper,
        previousLine,
        logCollection,
        cancelDisposed,
        queryPosition,
        wrapperLength,
        uriList,
        idCollection,
        currentLog,
        outputDisposed,
        captionList,
        childUserData,
        messageCount,
        /// <summary>
        /// From here each value is explicit and leaves gaps, for example 20 then 30.
        /// </summary>
        keywordsList = 20,
        addressInitialized = 30,
        rootOptions = 95,
        firstFilter = 110,
        valuesSet = 189,
        parentLine = 190,
        rootData = 510,
        versionHeader = 830

    }
}
