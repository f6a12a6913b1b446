using PRIRORA.IODevice.Memory;

namespace PRIRORA.IODevice.Memory
{
    /// <summary>
    /// A queue scope for debug models.
    /// </summary>
    internal abstract class QueueScopeActivityService : BlockOfMemory
    {
        /// <summary>
        /// The maximum number of words.
        /// </summary>
        /// <value>The maximum number of words.</value>
        public override abstract ushort MaxWords { get; }
        /// <summary>
        /// Initializes a new instance of the <see cref="QueueScopeActivityService"/> class.
        /// </summary>
        protected QueueScopeActivityService() :
            base(null, 0)
        {
        }
        /// <summary>
        /// Handles the memory changed.
        /// </summary>
        /// <param name="memoryWindow">The memory window.</param>
        /// <param name="localAddress">The local address.</param>
        /// <returns>System.UInt16.</returns>
        public override ushort HandleMemoryChanged(MemoryWindow memoryWindow, uint localAddress)
        {
            // Every change reports 0x01 no matter which window or address changed; the block is
            // built with a null first argument and zero, so subclasses supply only MaxWords.
            return 0x01;
        }
    }
}
