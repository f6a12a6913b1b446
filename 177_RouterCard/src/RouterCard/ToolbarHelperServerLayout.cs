namespace RouterCard
{
    // ---[ ToolbarHelperServerLayout ]------------------------------------------------

    /// <summary>
    /// Memory offsets of card information data fields
    /// </summary>
    internal enum ToolbarHelperServerLayout
    {
        nextPropStore = 0,

        syncObjectCache = 1,

        activeManager = 2,

        wrapperDisposed = 3,

        firstName = 4,

        filterInitialized = 5,

        timerInstance = 6,

        firstKeywords = 7,

        outputLength = 8,

        handlerDisposed = 9,

        lastUri = 10,

        idHandle = 11,

        nextLock = 12,

        line = 13,

        /// <summary>
        /// Offsets 13 to 19 between line and this value are unused padding.
        /// </summary>
        syncObjectAvailable = 20, //!< memory offset for rack card status message: port count, module count, MADI channels per module and MADI sampling frequencies.

        queryInstance = 30,

        /// <summary>
        /// Last offset of hosted card 0's data, read inclusively.
        /// </summary>
        userDataToken = 95,

        lastReason = 110,

        /// <summary>
        /// Card 1 holds this single offset, read inclusively.
        /// </summary>
        namesInstance = 189,

        lastWrapper = 190,

        /// <summary>
        /// Offsets 190 to 509 form the lower analogue range, 320 offsets or 32 channels of 10.
        /// </summary>
        querySet = 510,

        /// <summary>
        /// End of the upper analogue range, another 320 offsets from 510.
        /// </summary>
        urlMap = 830

    } // ToolbarHelperServerLayout
}
