/*
 * Provides two engine-backed helpers. One turns the audio engine's internal MADI connectors into
 * router card hosts that all share one environment. The other is a fixed memory context for one IO
 * slot, whose memory controller comes from the shared audio engine and whose reader/writer is
 * bound to that context.
 */
using System.Linq;
using System.Text;
using PRIRORA.AudioEngineLib;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.ConsoleIO;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.LocalIO;
using PRIRORA.Severity;

namespace LocalIO
{
    internal sealed class EmulatorTableMemoryResolver : MadiIoRange
    {
        private readonly IEnvironment environment;

        public EmulatorTableMemoryResolver(IEnvironment environment, ConsoleSampleRateStatus sampleRateStatus) :
                base(AudioEngine.InternalMadiConnectorIndices, (SampleRateStatus) sampleRateStatus)
        {
            this.environment = environment;
        }

        public RouterCardHost[] CopyResource()
        {
            // The index overload of Select gives each host the connector's position in
            // MadiConnectors.
            return MadiConnectors.Select(CreateHost).ToArray();
        }

        private RouterCardHost CreateHost(MadiConnector connector, int index)
        {
            return new RouterCardHost(index, environment, connector);
        }
    }

    internal sealed class LineLayoutMemoryResolver : IMemoryContext
    {
        private readonly MemoryController memoryController;
        private readonly ReaderWriter readerWriter;

        public LineLayoutMemoryResolver(int slot)
        {
            // This is assigned before readerWriter, so the controller is already set when the
            // ReaderWriter is handed this context.
            memoryController = ChangeTeltanexAndJoinDirectory.GetIOMemoryController(slot);
            readerWriter = new ReaderWriter(this);
        }

        public static AudioEngine ChangeTeltanexAndJoinDirectory
        {
            get
            {
                return AudioEngine.Instance;
            }
        }

        public ReaderWriter AttachCommandAndJoinDirectory
        {
            get
            {
                return readerWriter;
            }
        }

        public Encoding TextEncoding
        {
            get
            {
                // Unicode here is UTF-16 little-endian, so each char takes two bytes for text in
                // the Basic Multilingual Plane.
                return Encoding.Unicode;
            }
        }

        /// <summary>
        /// The block size is fixed at 1024 and the offset at zero, the same for every slot.
        /// </summary>
        public uint BlockSize
        {
            get
            {
                return 1024;
            }
        }

        public uint BlockOffset
        {
            get
            {
                return 0;
            }
        }

        public MemoryController MemoryController
        {
            get
            {
                return memoryController;
            }
        }

        IDaisyChainable IMemoryContext.DaisyChainElement
        {
            get
            {
                // This always returns null; the explicit interface implementation keeps it off the
                // class's public surface.
                return null;
            }
        }

        public SeverityTraceSource Trace
        {
            get
            {
                return InternalIODriver.Trace;
            }
        }
    }
}
