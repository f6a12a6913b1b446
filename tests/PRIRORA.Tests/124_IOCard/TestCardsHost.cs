using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRIRORA.IOCard;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Severity;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Tests.IODeviceMemory;

namespace PRIRORA.Tests.IOCard
{
    internal sealed class TestOperatingLevel : IProvidesOperatingLevel
    {
        private double m_value;

        public double Value
        {
            get => m_value;
            set
            {
                m_value = value;
                ValueChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler ValueChanged;
    }

    /// <summary>
    /// A router card as the I/O cards see it: a memory map read and written through a ReaderWriter
    /// over a device that takes every write at once, hosting cards at 0x100 and 0x140, with the
    /// channel names in memory from 190 (ADCs) and 510 (DACs), ten words each.
    /// </summary>
    internal sealed class TestCardsHost : IHostsIOCards, IMemoryContext, IDisposable
    {
        private static int s_hostIds = 0x124000;

        public TestCardsHost(params Configuration[] configurations)
        {
            MemoryController = new LoopbackController();
            var readerWriter = new ReaderWriter(this);
            MemoryReader = readerWriter;
            MemoryWriter = readerWriter;
            AttentionClearAll = new AttentionClearAll(Trace);
            var host = new Host(new HostID((uint)System.Threading.Interlocked.Increment(ref s_hostIds)), "Rack");
            Slot = new Slot(new SubHost(host, 1, "IOCards"), 1, "1");
            HostedIOCards = configurations
                .Select((configuration, index) => new CardDriver(this, (ushort)index, (ushort)(0x100 + 0x40 * index), configuration))
                .ToArray();
        }

        public Slot Slot { get; }

        public LoopbackController MemoryController { get; }

        public TestOperatingLevel Level { get; } = new TestOperatingLevel();

        /// <summary>Device IOs of one direction, numbered from 1, for the cards to take in turn.</summary>
        public IEnumerator<DeviceIO> NewDeviceIOs(IoStyle style, int count)
        {
            return Enumerable.Range(1, count)
                .Select(i => new DeviceIO(new Io(Slot, (ushort)i, style, style + " " + i, Signals.Audio, 1)))
                .ToList()
                .GetEnumerator();
        }

        /// <summary>The word the device holds at a local address.</summary>
        public ushort Word(uint localAddress) => MemoryReader.ReadMemory(localAddress);

        /// <summary>The device reports a new word at a local address of a card's memory map.</summary>
        public void DeviceWrites(CardDriver card, uint localAddress, ushort word)
        {
            var stamped = new[] { ((uint)word << 16) | LoopbackController.HeaderId };
            card.WordsInMemory[localAddress].HandleMemoryChanged(new MemoryWindow(stamped, 0, 1), localAddress);
        }

        public CardDriver[] HostedIOCards { get; }

        public IProvidesOperatingLevel OperatingLevel => Level;

        public AttentionClearAll AttentionClearAll { get; }

        public NameStringInMemory[] MakeAdcNames(CardDriver card, IEnumerable<Io> ios) => MakeNames(ios, 190 + card.GlobalIndex * 160);

        public NameStringInMemory[] MakeDacNames(CardDriver card, IEnumerable<Io> ios) => MakeNames(ios, 510 + card.GlobalIndex * 160);

        private NameStringInMemory[] MakeNames(IEnumerable<Io> ios, int topAddress)
        {
            return ios.Select((io, index) => new NameStringInMemory(this, (uint)(topAddress + 10 * index), 10)).ToArray();
        }

        public SeverityTraceSource Trace { get; } = new SeverityTraceSource("Tests.IOCard");

        public bool CanWriteToMemory { get; set; } = true;

        public IReadsMemory MemoryReader { get; }

        public IWritesMemory MemoryWriter { get; }

        public Encoding TextEncoding => Encoding.ASCII;

        public uint BlockSize => 1024;

        public uint BlockOffset => 0;

        MemoryController IMemoryContext.MemoryController => MemoryController;

        public IDaisyChainable DaisyChainElement => null;

        public void Dispose()
        {
            foreach (var card in HostedIOCards)
                card.Dispose();
        }
    }
}
