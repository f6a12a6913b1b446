/*
 * Byte codes numbered 1 to 23 with 13 left out. They are sequential numbers, not single bits, so
 * they cannot be combined as flags without ambiguity: activeManager (3), for example, equals
 * nextPropStore | syncObjectCache. Each code therefore stands for one case and has to be matched
 * by equality.
 */
using PRIRORA.UtilsLib;
using ProcessUtil = PRIRORA.UtilsLib.ProcessUtil;

namespace SyncCard
{
    public class OptionsTokenServerLayout
    {
        public const byte nextPropStore = 1;
        public const byte syncObjectCache = 2;
        public const byte activeManager = 3;
        public const byte wrapperDisposed = 4;
        public const byte firstName = 5;
        public const byte filterInitialized = 6;
        public const byte timerInstance = 7;
        public const byte firstKeywords = 8;
        public const byte outputLength = 9;
        public const byte handlerDisposed = 10;
        public const byte lastUri = 11;
        public const byte idHandle = 12;
        public const byte nextLock = 14;
        public const byte line = 15;
        public const byte syncObjectAvailable = 16;
        public const byte queryInstance = 17;
        public const byte userDataToken = 18;
        public const byte lastReason = 19;
        public const byte namesInstance = 20;
        public const byte lastWrapper = 21;
        public const byte querySet = 22;
        public const byte urlMap = 23;
    }
}
