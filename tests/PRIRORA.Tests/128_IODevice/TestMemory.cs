using System.Text;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.Severity;

namespace PRIRORA.Tests.IODeviceMemory
{
    /// <summary>
    /// A memory controller whose device takes every write at once: the written words come back as
    /// memory updates, each stamped with the device's header id.
    /// </summary>
    internal sealed class LoopbackController : MemoryController
    {
        public const ushort HeaderId = 0x0012;

        public LoopbackController(int daisyChainCount = 1) : base(0, daisyChainCount)
        {
        }

        public int Writes { get; private set; }

        protected override void SendValidatedData(int daisyChainIndex, int address, ushort[] data)
        {
            Writes++;
            var stamped = new uint[data.Length];
            for (var i = 0; i < data.Length; i++)
                stamped[i] = ((uint)data[i] << 16) | HeaderId;
            UpdateMemory(daisyChainIndex, address, data.Length, stamped);
        }
    }

    /// <summary>One block of a device's memory map, read and written through a ReaderWriter.</summary>
    internal sealed class TestMemoryContext : IMemoryContext, BlockOfMemory.IContext
    {
        public TestMemoryContext(MemoryController controller, bool canWrite = true)
        {
            MemoryController = controller;
            CanWriteToMemory = canWrite;
            var readerWriter = new ReaderWriter(this);
            MemoryReader = readerWriter;
            MemoryWriter = readerWriter;
        }

        public SeverityTraceSource Trace { get; } = new SeverityTraceSource("Tests.IODevice.Memory");

        public Encoding TextEncoding => Encoding.ASCII;

        public uint BlockSize => 256;

        public uint BlockOffset => 100;

        public MemoryController MemoryController { get; }

        public IDaisyChainable DaisyChainElement => null;

        public bool CanWriteToMemory { get; set; }

        public IReadsMemory MemoryReader { get; }

        public IWritesMemory MemoryWriter { get; }
    }
}
