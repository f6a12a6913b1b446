/*
 * Declares three enums and a one-property interface, none of which has behaviour of its own. The
 * enums share their leading member names, but their numbering differs after the tenth member, so
 * casting a value from one enum to another does not always keep its name.
 */
namespace AudioEngine
{
    /// <summary>
    /// Members are numbered implicitly from 0 in declaration order, so parentUri is 0 and dataID,
    /// the last, is 96; inserting or reordering a member shifts every later value.
    /// </summary>
    internal enum ClientResolver
    {
        parentUri,
        cancelAvailable,
        containerDisposed,
        sessionPosition,
        generatorInstance,
        valuesPosition,
        uriCache,
        queryHeader,
        userDataSet,
        outputList,
        wrapperPosition,
        logMap,
        childOutput,
        syncObjectMap,
        reasonInitialized,
        parentLog,
        childLock,
        fontInitialized,
        sessionCache,
        cancelLength,
        firstOptions,
        logHandle,
        generatorHandle,
        reasonID,
        outputAvailable,
        currentWindow,
        generatorSet,
        versionID,
        uriID,
        outputInstance,
        firstFont,
        currentFilter,
        lastCancel,
        reasonCache,
        containerInstance,
        wrapperHandle,
        currentReason,
        firstVersion,
        nextFilter,
        userDataHandle,
        filterLength,
        childId,
        rootValues,
        colorCollection,
        messageList,
        queryHandle,
        fontPosition,
        nodeCount,
        outputHandle,
        colorList,
        versionInstance,
        optionsID,
        logInstance,
        urlID,
        firstWindow,
        propStoreList,
        lastCaption,
        currentLock,
        logHeader,
        previousManager,
        windowID,
        generatorInitialized,
        wrapperHeader,
        sessionInitialized,
        lockPosition,
        nextName,
        firstCaption,
        sessionID,
        colorPosition,
        syncObjectInstance,
        variable,
        lastPropStore,
        windowSet,
        logPosition,
        addressCache,
        reasonMap,
        childValues,
        nameCount,
        previousPropStore,
        filterPosition,
        namesCount,
        valuesMap,
        urlHeader,
        currentQuery,
        optionsToken,
        window,
        handlerSet,
        syncObjectHeader,
        nextVersion,
        addressID,
        userDataID,
        logAvailable,
        addressHeader,
        activeNames,
        userData,
        categoryCollection,
        dataID
    }



    /// <summary>
    /// The first ten names match ClientResolver and have the same values, 0 to 9.
    /// </summary>
    internal enum ActivitySerializer
    {
        parentUri,
        cancelAvailable,
        containerDisposed,
        sessionPosition,
        generatorInstance,
        valuesPosition,
        uriCache,
        queryHeader,
        userDataSet,
        outputList,


        /// <summary>
        /// This member is set explicitly to 15, so 10 to 14 have no name here, while
        /// ClientResolver's wrapperPosition is 10; casting ClientResolver.wrapperPosition to this
        /// enum gives an unnamed value.
        /// </summary>
        wrapperPosition = 15
    }

    /// <summary>
    /// Its five names match the first five of the other enums, with the same values 0 to 4.
    /// </summary>
    internal enum TeltanexToken
    {
        parentUri,
        cancelAvailable,
        containerDisposed,
        sessionPosition,
        generatorInstance
    }

    /// <summary>
    /// The property is write-only, so code holding this interface can set DisableLine but cannot
    /// read it back.
    /// </summary>
    internal interface ConfigSettings
    {
        bool DisableLine { set; }

    }
}
