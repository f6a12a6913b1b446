using SolteRen;

using PRIRORA.MeterSlotsLib;
using PRIRORA.Severity;
using PRIRORA;

namespace TempestDante.Metering
{
    /// <summary>
    /// Extension methods manipulating integer uids.
    /// </summary>
    static class CommandConverterPartitionOptions
    {
        /// <summary>
        /// Reserved meter uid that is never handed out.
        /// </summary>
        public const int activeSession = 0;

        /// <summary>
        /// Highest meter supported by Dante meter
        /// files.
        /// </summary>
        public const int parentLock = 8191;

        /// <summary>
        /// Returns the first uid that may be handed out.
        /// </summary>
        public static int ChangeMemory()
        {
            // The range starts just above the reserved uid, so with the reserved value 0 the first
            // uid handed out is 1.
            return activeSession + 1;
        }

        /// <summary>
        /// Returns whether the uid lies within the valid meter range.
        /// </summary>
        /// <param name="activeSession"></param>
        public static bool RebuildPath(this int activeSession)
        {
            // Valid uids are everything up to and including 8191 except the reserved value; there
            // is no lower bound, so a negative uid also passes this check.
            return activeSession != CommandConverterPartitionOptions.activeSession && (activeSession <= parentLock);
        }
    }
}
