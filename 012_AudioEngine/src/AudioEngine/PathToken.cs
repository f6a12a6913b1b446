/*
 * Holds a flat table of 36 integer constants numbered 0 through 35 with no gaps, so each value
 * appears once. The class has no instance state and no logic, and callers read these values
 * directly as compile-time constants. Because they are const, a changed value only reaches code
 * that uses it after that code is recompiled.
 */
namespace AudioEngine
{
    /// <summary>
    /// Static class defining the addresses of out device parameters
    /// </summary>
    internal class PathToken
    {
        /// <summary>
        /// The first four values, 0 through 3, form a group set apart from the entries that follow.
        /// </summary>
        public const int nextPropStore = 0;                 //  Inputs and Outputs to the stream bank
        public const int syncObjectCache = 1;
        public const int activeManager = 2;
        public const int wrapperDisposed = 3;

        // Message addresses
        public const int firstName = 4;
        public const int filterInitialized = 5;
        public const int timerInstance = 6;
        public const int firstKeywords = 7;

        /// <summary>
        /// Each value is written as a literal, so a new entry needs an unused number picked by
        /// hand, and a duplicate would compile without any error.
        /// </summary>
        public const int outputLength = 8;
        public const int handlerDisposed = 9;                      
        public const int lastUri = 10;                      
        public const int idHandle = 11;                      
        public const int nextLock = 12;
        public const int line = 13;
        public const int syncObjectAvailable = 14;
        public const int queryInstance = 15;
        public const int userDataToken = 16;
        public const int lastReason = 17;
        public const int namesInstance = 18;
        public const int lastWrapper = 19;
        public const int querySet = 20;
        public const int urlMap = 21;
        public const int valuesID = 22;
        public const int parentSyncObject = 23;
        public const int sessionEnabled = 24;
        public const int colorLength = 25;
        public const int lockHeader = 26;
        public const int syncObjectCollection = 27;
        public const int idCollection = 28;
        public const int keywordsMap = 29;
        public const int filterAvailable = 30;
        public const int managerToken = 31;
        public const int propStoreCache = 32;
        public const int messageMap = 33;
        public const int containerCollection = 34;
        /// <summary>
        /// 35 is the highest value, so an entry appended after it would take 36 to keep the
        /// sequence unbroken.
        /// </summary>
        public const int valuesCache = 35;
    }

}
