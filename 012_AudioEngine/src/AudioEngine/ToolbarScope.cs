/*
 * Defines a fixed layout of integer offsets. Each constant equals the previous constant plus a
 * block size, so the blocks lie end to end starting at 0. The class has no state.
 */
namespace AudioEngine
{
    public class ToolbarScope
    {
        public ToolbarScope()
        {
        }

        /// <summary>
        /// The first offset starts the sequence at 0.
        /// </summary>
        public const int childHandler = 0;
        /// <summary>
        /// Each line adds the size of the previous block. For example, 0 + 16 = 16, then 16 + 96 =
        /// 112 for idInstance, and 112 + 16 = 128 for userDataAvailable.
        /// </summary>
        public const int sessionPosition = childHandler + 16;
        public const int idInstance = sessionPosition + 96;
        public const int userDataAvailable = idInstance + 16;
        /// <summary>
        /// The pattern continues here: 128 + 2048 = 2176. Changing any one block size shifts every
        /// offset declared after it by the same amount.
        /// </summary>
        public const int containerInstance = userDataAvailable + 2048;
        public const int nameHandle = containerInstance + 1872;
        public const int firstVersion = nameHandle + 304;
        public const int nameLength = firstVersion + 512;
        public const int namesList = nameLength + 224;
        public const int firstOptions = namesList + 224;
        public const int activeCancel = firstOptions + 224;
        public const int idMap = activeCancel + 224;
        public const int dataMap = idMap + 320;
        public const int lastCategory = dataMap + 256;
        public const int previousUserData = lastCategory + 304;
        public const int syncObjectCount = previousUserData + 256;
        public const int parentWindow = syncObjectCount + 208;
        public const int activeOptions = parentWindow + 64;
        public const int handlerSet = activeOptions + 464;
        public const int reasonPosition = handlerSet + 64;
        public const int idInitialized = reasonPosition + 64;
        public const int addressAvailable = idInitialized + 128;
        public const int urlList = addressAvailable + 128;
        public const int colorInstance = urlList + 32;
        public const int currentOptions = colorInstance + 48;
        public const int activeSession = currentOptions + 48;
        public const int nameDisposed = activeSession + 64;
        public const int keywordsInitialized = nameDisposed + 80;
        public const int nextQuery = keywordsInitialized + 80;
        public const int captionCache = nextQuery + 96;
        public const int firstSession = captionCache + 32;
        public const int windowLength = firstSession + 64;
        public const int nextWrapper = windowLength + 128;
        public const int handlerDisposed = nextWrapper + 96;
        public const int fontDisposed = handlerDisposed + 32;
        public const int valuesHeader = fontDisposed + 112;
        public const int parentQuery = valuesHeader + 16;
        public const int dataCache = parentQuery + 80;
        public const int outputCount = dataCache + 80;
        public const int dataHandle = outputCount + 64;
        public const int generatorDisposed = dataHandle + 112;
        public const int colorCount = generatorDisposed + 96;
        public const int filterInitialized = colorCount + 96;
        public const int currentColor = filterInitialized + 96;
        public const int lockHeader = currentColor + 32;
        public const int addressCollection = lockHeader + 16;
        public const int nextPath = addressCollection + 32;
        public const int parentData = nextPath + 16;
        public const int nodeLength = parentData + 64;
        public const int syncObjectDisposed = nodeLength + 96;
        /// <summary>
        /// This block is 768 long, which makes nextNames = syncObjectDisposed + 768. A larger or
        /// smaller value would move pathCollection and every later offset.
        /// </summary>
        public const int nextNames = syncObjectDisposed + 768;
        public const int pathCollection = nextNames + 352;
        public const int lastFilter = pathCollection + 64;
        public const int syncObjectSet = lastFilter + 64;
        public const int logAvailable = syncObjectSet + 64;
        public const int syncObjectCache = logAvailable + 64;
        public const int lockAvailable = syncObjectCache + 48;
        public const int dataCollection = lockAvailable + 32;
        public const int timerID = dataCollection + 48;
        public const int previousLine = timerID + 32;
        public const int childCategory = previousLine + 32;
        public const int lockList = childCategory + 16;
        public const int windowHandle = lockList + 48;
        public const int managerToken = windowHandle + 48;
        public const int color = managerToken + 64;
        public const int captionList = color + 64;
        public const int firstCaption = captionList + 16;
        public const int activeId = firstCaption + 16;
        public const int outputInstance = activeId + 80;
        public const int reasonInstance = outputInstance + 48;
        public const int firstData = reasonInstance + 32;
        public const int categoryInstance = firstData + 32;
        public const int lastCaption = categoryInstance + 48;
        public const int propStoreCount = lastCaption + 48;
        public const int currentManager = propStoreCount + 512;
        public const int uriAvailable = currentManager + 480;
        public const int activeFilter = uriAvailable + 352;
        public const int currentTimer = activeFilter + 272;
        public const int firstGenerator = currentTimer + 48;
        /// <summary>
        /// colorHandle is the last offset. No size for its block is given, so the total length of
        /// the layout cannot be worked out from these constants.
        /// </summary>
        public const int colorHandle = firstGenerator + 400;
    }
}
