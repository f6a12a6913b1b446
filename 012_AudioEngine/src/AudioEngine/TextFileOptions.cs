// ReSharper disable once ClassNeverInstantiated.Global
namespace AudioEngine
{
    // ReSharper disable once InconsistentNaming
    class TextFileOptions
    {
        /// <summary>
        /// Fifty-two int constants hold the consecutive values 0 to 51, and no two are the same. As
        /// const fields they are copied into the code that uses them when it is compiled. The name
        /// firstPath here is 5 and has nothing to do with ActivityInvoker.firstPath.
        /// </summary>
        public const int
            activeSession = 0,
            parentLock = 1,
            optionsCache = 2,
            managerCollection = 3,
            valuesPosition = 4,
            firstPath = 5,
            timerDisposed = 6,
            rootCategory = 7,
            nameCount = 8,
            logCache = 9,
            currentCaption = 10,
            propStoreList = 11,
            lastUrl = 12,
            valuesID = 13,
            namesMap = 14,
            dataHandle = 15,
            sessionMap = 16,
            firstKeywords = 17,
            managerID = 18,
            versionToken = 19,
            activePath = 20,
            currentHandler = 21,
            sessionHandle = 22,
            namesList = 23,
            rootPropStore = 24,
            container = 25,
            managerLength = 26,
            dataCount = 27,
            containerSet = 28,
            lockToken = 29,
            activeCaption = 30,
            cancelDisposed = 31,
            currentColor = 32,
            activeUserData = 33,
            previousMessage = 34,
            rootNode = 35,
            childValues = 36,
            versionMap = 37,
            versionAvailable = 38,
            previousOptions = 39,
            syncObjectCache = 40,
            caption = 41,
            dataEnabled = 42,
            cancelInitialized = 43,
            urlMap = 44,
            lineCache = 45,
            reasonSet = 46,
            childHandler = 47,
            childAddress = 48,
            lastCaption = 49,
            childCaption = 50,
            activeOptions = 51;
    }
}
