/*
 * Declares forty-three public integer constants numbered from 0 to 42 in declaration order, one
 * apart with no gaps, so each name maps to a distinct index. The class holds no state and no
 * methods; it only gathers these compile-time values under one name.
 */
namespace AudioEngine
{
    class ActivatorDesigner
    {
        /// <summary>
        /// Values are assigned by hand, so inserting a constant in the middle means renumbering
        /// every later one to keep them distinct and consecutive; the last, addressHeader, is 42,
        /// giving 43 values in all.
        /// </summary>
        public const int previousKeywords = 0;
        public const int urlInstance = 1;
        public const int generatorCache = 2;
        public const int lastUri = 3;
        public const int childSession = 4;
        public const int rootGenerator = 5;
        public const int currentNode = 6;
        public const int variableToken = 7;
        public const int activeCancel = 8;
        public const int uriInitialized = 9;
        public const int dataEnabled = 10;
        public const int syncObjectCache = 11;
        public const int messageHandle = 12;
        public const int fontPosition = 13;
        public const int nextHandler = 14;
        public const int nodeID = 15;
        public const int nameInstance = 16;
        public const int idList = 17;
        public const int dataList = 18;
        public const int keywordsSet = 19;
        public const int pathHeader = 20;
        public const int nextPath = 21;
        public const int containerID = 22;
        public const int filterHandle = 23;
        public const int generatorEnabled = 24;
        public const int captionSet = 25;
        public const int currentWindow = 26;
        public const int rootQuery = 27;
        public const int windowHeader = 28;
        public const int colorDisposed = 29;
        public const int windowPosition = 30;
        public const int timerID = 31;
        public const int containerMap = 32;
        public const int rootWindow = 33;
        public const int childLine = 34;
        public const int childColor = 35;
        public const int rootNode = 36;
        public const int timerMap = 37;
        public const int previousName = 38;
        public const int colorCount = 39;
        public const int pathLength = 40;
        public const int dataInitialized = 41;
        public const int addressHeader = 42;
    }
}
