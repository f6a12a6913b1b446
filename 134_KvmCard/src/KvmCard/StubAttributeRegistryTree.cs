/*
 * Holds a fixed set of byte codes as public constants, one per dictionary word; the class has no
 * other members, so callers read the values directly.
 */
namespace KvmCard
{
    /// <summary>
    /// Define each word in the dictionary
    /// </summary>
    class StubAttributeRegistryTree
    {
        /// <summary>
        /// Values run 1 to 6, then 10 to 20, then 27 to 31, so the numbers in the gaps have no
        /// constant here.
        /// </summary>
        public const byte urlList = 1;
        public const byte cancelInitialized = 2;
        public const byte parentVersion = 3;
        public const byte childUrl = 4;
        public const byte userDataID = 5;
        public const byte categoryID = 6;
        public const byte keywordsCount = 10;
        public const byte queryCache = 11;
        public const byte containerCollection = 12;
        public const byte categoryEnabled = 13;
        public const byte lineList = 14;
        public const byte namesLength = 15;

        public const byte userDataInitialized = 16;
        public const byte variableCollection = 17;
        public const byte userDataCollection = 18;
        public const byte rootValues = 19;
        public const byte keywordsPosition = 20;
        public const byte rootWindow = 27;

        public const byte filterInitialized = 28;
        public const byte uriToken = 29;
        public const byte handlerCollection = 30;
        public const byte wrapperLength = 31;
        
        /// <summary>
        /// The last two codes, 69 and 70, stand apart from all the others.
        /// </summary>
        public const byte nodePosition = 69;
        public const byte userData = 70;
    }
}
