using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;

namespace PRIRORA.IODevice.Memory
{
    /// <summary>
    /// Provides the 'write memory' service for 'Write' command implementations.
    /// </summary>
    internal abstract class DirectoryEventArgsActivityService : IWritesMemory
    {
        /// <summary>
        /// <see cref="IWritesMemory.WriteMemory(uint,ushort)" />
        /// </summary>
        public abstract bool WriteMemory(uint address, ushort theInt);
        /// <summary>
        /// <see cref="IWritesMemory.WriteMemory(uint,ushort[])" />
        /// </summary>
        public bool WriteMemory(uint address, ushort[] data)
        {
            // Block writes are never applied and always report false; only the single-word
            // WriteMemory overload comes from the subclass.
            return false;
        }
        /// <summary>
        /// <see cref="IWritesMemory.WriteStringToMemory" />
        /// </summary>
        public bool WriteStringToMemory(uint address, string theString, ushort maxWords, StringWriteStyles styles)
        {
            // String writes are never applied and always report false, whatever the styles or
            // maxWords.
            return false;
        }
    }
}
