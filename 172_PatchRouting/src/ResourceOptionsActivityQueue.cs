using PRIRORA.CmdInterp;
using PRIRORA.SolraLor;

namespace PatchRouting
{
    /// <summary>
    /// A container for patching data indices.
    /// </summary>
    internal static class ResourceOptionsActivityQueue
    {
        /// <summary>
        /// Client Address index
        /// </summary>
        public const int queryHeader = 0;
        /// <summary>
        /// User FILE path index
        /// </summary>
        public const int currentKeywords = 1;
        /// <summary>
        /// Emulator CLIENT address
        /// </summary>
        public const int firstUserData = 2;
        /// <summary>
        /// Emulator client/SERVER address
        /// </summary>
        public const int timerMap = 3;
        /// <summary>
        /// Emulator server ADDRESS
        /// </summary>
        public const int nodeLength = 4;
        /// <summary>
        /// Emulator client address
        /// </summary>
        public const int nextReason = 5;
    }
}
