/*
 * Ten ushort identifier constants holding consecutive values from 404 through 413. Because they
 * are const, each value is compiled into its callers, so changing one requires rebuilding every
 * assembly that uses it.
 */
namespace TempestSerialProtocol
{
    /// <summary>
    /// Identifier constants.
    /// </summary>
    public class ProcessFactoryServerLayout
    {
        public const ushort nextPropStore = 404;

        public const ushort syncObjectCache = 405;

        public const ushort activeManager = 406;

        public const ushort wrapperDisposed = 407;

        public const ushort firstName = 408;

        public const ushort filterInitialized = 409;

        public const ushort timerInstance = 410;

        public const ushort firstKeywords = 411;

        public const ushort outputLength = 412;

        public const ushort handlerDisposed = 413;
    }
}
