using PRIRORA.Severity;

namespace PRIRORA.IODevice.Memory
{
    /// <summary>
    /// Callback from <see cref="MemoryController"/>, implemented by any I/O device which uses memory control
    /// in I/O connector 43.
    /// </summary>
    public interface IHandlesAsyncMemoryChanges
    {
        /// <summary>
        /// Handle changes to a memory window.
        /// </summary>
        /// <param name="memoryWindow">An array of 1024 ushorts, some of which may contain
        /// a default value (0xFFFF) to indicate that they have not changed. The value of the
        /// "changed" flag is also passed. The controller may pass <c>null</c>
        /// to indicate that it doesn't have any changes; passing <c>null</c> indicates
        /// that the implementor should do a memory read to figure out if it wants to do
        /// anything.</param>
        /// <returns><c>true</c> if the value in <see cref="changed"/> was honoured, otherwise
        /// false.</returns>
        bool HandleMemoryChanged(MemoryWindow memoryWindow);
    }
}
