/*
 * Single-bit masks for bits 0 to 6, so any of them can be ORed together and tested with a bitwise
 * AND.
 */
using PRIRORA.Severity;
using PRIRORA.SerialFramework;

namespace SyncCard
{
    public class MenuItemOptionsServerLayout
    {
        public const byte nextPropStore = 1;
        public const byte syncObjectCache = 2;
        public const byte activeManager = 4;
        public const byte wrapperDisposed = 8;
        public const byte firstName = 16;
        public const byte filterInitialized = 32;
        public const byte timerInstance = 64;
    }
}
