/*
 * Byte constants with values from 1 to 44, with gaps such as 7 to 9, 19 to 20 and 23 to 26. The
 * values 10, 12, 15, 16, 17 and 18 equal the message-type bytes that FileEventArgsServerLayout
 * passes as literals. Because they are const, their values are compiled into each caller, so
 * changing one requires rebuilding every assembly that uses it.
 */
namespace TempestSerialProtocol
{
    /// <summary>
    /// Convenience defines.
    /// </summary>
    public class EmulatorInvokerServerLayout
    {
        public const byte nextPropStore = 1;

        public const byte syncObjectCache = 2;

        public const byte activeManager = 3;

        public const byte wrapperDisposed = 4;

        public const byte firstName = 5;

        public const byte filterInitialized = 6;

        public const byte timerInstance = 10;

        public const byte firstKeywords = 11;

        public const byte outputLength = 12;

        public const byte handlerDisposed = 13;

        public const byte lastUri = 14;

        public const byte idHandle = 15;

        public const byte nextLock = 16;

        public const byte line = 17;

        public const byte syncObjectAvailable = 18;

        public const byte queryInstance = 21;

        public const byte userDataToken = 22;

        public const byte lastReason = 27;

        public const byte namesInstance = 28;

        public const byte lastWrapper = 29;

        public const byte querySet = 30;

        public const byte urlMap = 31;

        public const byte valuesID = 32;

        public const byte parentSyncObject = 33;

        public const byte sessionEnabled = 34;

        public const byte colorLength = 35;

        public const byte lockHeader = 36;

        public const byte syncObjectCollection = 38;

        public const byte idCollection = 42;

        public const byte keywordsMap = 43;

        public const byte filterAvailable = 44;
    }
}
