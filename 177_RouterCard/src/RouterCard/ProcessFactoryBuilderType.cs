namespace RouterCard
{
    /// <summary>
    /// Values are fixed numbers and not contiguous past thirteen, so members must keep their
    /// explicit values when others are added.
    /// </summary>
    internal enum ProcessFactoryBuilderType
    {
        parentName = 0,
        lastSyncObject = 1,
        nextWrapper = 2,
        containerSet = 3,
        previousNode = 4,
        optionsPosition = 5,
        propStore = 6,
        timerEnabled = 7,
        activeQuery = 8,
        firstUri = 9,
        nextLine = 10,
        categoryCollection = 11,
        cancelID = 12,
        firstGenerator = 13,
        firstContainer = 20,
        containerInstance = 30,
        managerInitialized = 95,
        fontList = 110,
        keywordsCount = 189,
        windowDisposed = 190,
        cancelToken = 510,
        handlerEnabled = 830
    }
}
