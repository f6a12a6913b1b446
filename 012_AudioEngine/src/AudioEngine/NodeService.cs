/*
 * Defines a fixed set of named integer constants, numbered 0 to 51 with no gaps or repeats, plus
 * an empty constructor. The class has no fields or methods and holds no state, so it only supplies
 * these values to code in its own assembly.
 */
namespace AudioEngine
{
    /// <summary>
    /// Each member is const and so implicitly static: code reads it through the type name, and the
    /// compiler embeds the literal value at every place it is used.
    /// </summary>
    internal class NodeService
    {

        /// <summary>
        /// The values climb by one down the list. C# accepts two constants with the same value, so
        /// only this ordering keeps them distinct. Inserting a constant partway down would mean
        /// renumbering every later one.
        /// </summary>
        public const int nameToken = 0;

        public const int reasonCount = 1;

        public const int syncObjectLength = 2;

        public const int activeKeywords = 3;

        public const int activeNames = 4;

        public const int colorEnabled = 5;

        public const int reasonInstance = 6;

        public const int keywords = 7;

        public const int firstId = 8;

        public const int parentData = 9;

        public const int wrapperCache = 10;

        public const int handlerAvailable = 11;

        public const int wrapperLength = 12;

        public const int optionsCache = 13;

        public const int nextKeywords = 14;

        public const int nameInstance = 15;

        public const int windowCollection = 16;

        public const int generatorList = 17;

        public const int managerList = 18;

        public const int uriInitialized = 19;

        public const int activeSyncObject = 20;

        public const int lockInitialized = 21;

        public const int previousLine = 22;

        public const int propStoreInstance = 23;

        public const int currentGenerator = 24;

        public const int lineLength = 25;

        public const int sessionInitialized = 26;

        public const int activeOptions = 27;

        public const int urlToken = 28;

        public const int logAvailable = 29;

        public const int colorCache = 30;

        public const int firstGenerator = 31;

        public const int urlEnabled = 32;

        public const int addressPosition = 33;

        public const int outputCollection = 34;

        public const int syncObject = 35;

        public const int containerCache = 36;

        public const int previousOutput = 37;

        public const int optionsInitialized = 38;

        public const int generatorHandle = 39;

        public const int categoryHeader = 40;

        public const int optionsSet = 41;

        public const int uriPosition = 42;

        public const int lastValues = 43;

        public const int parentAddress = 44;

        public const int currentData = 45;

        public const int parentGenerator = 46;

        public const int uriHandle = 47;

        public const int generatorDisposed = 48;

        public const int filterPosition = 49;

        public const int captionLength = 50;

        /// <summary>
        /// This is the highest value, 51, which makes 52 constants in all.
        /// </summary>
        public const int queryInitialized = 51;

        /// <summary>
        /// The constructor does nothing, because there is no instance data to set up.
        /// </summary>
        public NodeService()
        {
        }
    }
}
