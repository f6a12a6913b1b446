using PRIRORA.IODevice.Memory;

namespace PRIRORA.AudioEngineLib.IO
{
    /// <summary>
    /// Object that queries memory from AIB cards
    /// </summary>
    public class MemoryControllersProvider : IHasMemoryControllers
    {
        /// <summary>
        /// A stateless singleton that forwards to AudioEngine.Instance; the private constructor
        /// stops other instances being created.
        /// </summary>
        public static readonly MemoryControllersProvider Instance = new MemoryControllersProvider();

        int IHasMemoryControllers.NumberOfControllers => AudioEngine.Instance.NumberOfControllers;

        MemoryController IHasMemoryControllers.GetIOMemoryController(int index)
        {
            return AudioEngine.Instance.GetIOMemoryController(index);
        }

        private MemoryControllersProvider()
        {
        }
    }
}
