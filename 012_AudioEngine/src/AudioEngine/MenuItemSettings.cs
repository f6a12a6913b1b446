/*
 * Defines forty named integer constants with consecutive values 0 through 39; the class holds no
 * state, and its empty constructor only makes instances possible.
 */
namespace AudioEngine
{
    internal class MenuItemSettings
    {
        /// <summary>
        /// Each value is one more than the one above it, so inserting a constant in the middle
        /// would renumber every constant after it.
        /// </summary>
        public const int parentName = 0;
        public const int lastSyncObject = 1;
        public const int nextWrapper = 2;
        public const int containerSet = 3;
        public const int previousNode = 4;
        public const int optionsPosition = 5;
        public const int propStore = 6;
        public const int timerEnabled = 7;
        public const int activeQuery = 8;
        public const int firstUri = 9;
        public const int nextLine = 10;
        public const int categoryCollection = 11;
        public const int cancelID = 12;
        public const int firstGenerator = 13;
        public const int firstContainer = 14;
        public const int containerInstance = 15;
        public const int managerInitialized = 16;
        public const int fontList = 17;
        public const int keywordsCount = 18;
        public const int windowDisposed = 19;
        public const int cancelToken = 20;
        public const int handlerEnabled = 21;
        public const int previousLog = 22;
        public const int uriDisposed = 23;
        public const int currentSyncObject = 24;
        public const int idAvailable = 25;
        public const int syncObjectHeader = 26;
        public const int outputCache = 27;
        public const int lineList = 28;
        public const int childOutput = 29;
        public const int lastAddress = 30;
        public const int nextColor = 31;
        public const int currentContainer = 32;
        public const int versionCache = 33;
        public const int filterLength = 34;
        public const int sessionCount = 35;
        public const int captionInstance = 36;
        public const int windowPosition = 37;
        public const int filterDisposed = 38;
        /// <summary>
        /// Since 39 is the largest value, an array indexed by these constants needs 40 entries.
        /// </summary>
        public const int sessionEnabled = 39;

        public MenuItemSettings() { }
    }
}
