using System.Text;
using PRIRORA.AudioEngineLib;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.ConsoleIO;
using PRIRORA.IODevice.Memory.Commands;
using PRIRORA.Severity;

namespace PRIRORA.LocalIO
{
    /// <summary>
    /// Encapsulation of the console configuration data.
    /// </summary>
    internal sealed class ConsoleConfiguration : IMemoryContext
    {
        #region Fields

        /// <summary>
        ///  The memory controller.
        /// </summary>
        private readonly MemoryController memoryController;

        /// <summary>
        /// Reader/writer for console configuration.
        /// </summary>
        private readonly ReaderWriter readerWriter;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ConsoleConfiguration" /> class.
        /// </summary>
        /// <param name="consoleModel">The console model.</param>
        public ConsoleConfiguration(int consoleModel)
        {
            // The controller is chosen by console model through the shared engine instance, so the
            // engine has to be available before construction.
            this.memoryController = Engine.GetIOMemoryController(consoleModel);
            // The reader/writer is given this object as its memory context, so the properties
            // below set how it reads and writes.
            this.readerWriter = new ReaderWriter(this);
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets the AudioEngine.
        /// </summary>
        public static AudioEngine Engine
        {
            get { return AudioEngine.Instance; }
        }

        /// <summary>
        /// Gets the memory reader/writer.
        /// </summary>
        public ReaderWriter MemoryReaderWriter
        {
            get { return this.readerWriter; }
        }

        /// <summary>
        /// Gets the text encoding for data that's read from and written to memory.
        /// </summary>
        public Encoding TextEncoding
        {
            // Text is stored as UTF-16 little-endian, which takes two bytes per character.
            get { return Encoding.Unicode; }
        }

        /// <summary>
        /// Gets the block size for memory access.
        /// </summary>
        public uint BlockSize
        {
            // This is a fixed 1024-unit block size, the same for every console model.
            get { return 1024u; }
        }

        /// <summary>
        /// Gets the block offset for memory access.
        /// </summary>
        public uint BlockOffset
        {
            // A zero offset means that blocks start at the beginning of the configuration memory.
            get { return 0u; }
        }

        /// <summary>
        /// Gets the memory controller.
        /// </summary>
        public MemoryController MemoryController
        {
            get { return this.memoryController; }
        }

        /// <summary>
        /// Gets the attached daisy chain element.
        /// </summary>
        /// <returns>Always null, as there is no attached IDaisyChainable.</returns>
        IDaisyChainable IMemoryContext.DaisyChainElement
        {
            // Returning null means that memory access goes directly to this context and not
            // through a chained element.
            get { return null; }
        }

        /// <summary>
        /// Gets the source line for Trace messages.
        /// </summary>
        public SeverityTraceSource Trace
        {
            // Trace output goes to the shared driver source and not to a source owned by this
            // instance.
            get { return InternalIODriver.Trace; }
        }

        #endregion Properties
    }
}
