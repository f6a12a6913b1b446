using System;
using System.Linq;
using System.Text;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.RouterCard;
using PRIRORA.Severity;
using PRIRORA.Tests.IOCard;
using PRIRORA.UtilsLib;

namespace PRIRORA.Tests.RouterCard
{
    /// <summary>
    /// The memory of a rack on a MADI port: words the rack writes come in stamped with its header id,
    /// and words the console writes are taken by the rack at once and come back the same way.
    /// </summary>
    internal sealed class RackController : MemoryController
    {
        public const ushort IngressEgressHeaderId = 0xace9;
        public const ushort EgressHeaderId = 0xacea;

        public RackController() : base(0, 1)
        {
        }

        public ushort HeaderId { get; set; } = IngressEgressHeaderId;

        public int Writes { get; private set; }

        public uint[] Stamp(ushort[] words) => words.Select(word => ((uint)word << 16) | HeaderId).ToArray();

        protected override void SendValidatedData(int daisyChainIndex, int address, ushort[] data)
        {
            Writes++;
            UpdateMemory(daisyChainIndex, address, data.Length, Stamp(data));
        }
    }

    /// <summary>
    /// A router card's host as a stage box driver is one: the memory block of its rack (0x400 words
    /// from 0, Unicode names) read and written through a ReaderWriter, an operating level and a
    /// trace; it hands the windows of memory the rack changes to the card.
    /// </summary>
    internal sealed class TestRackHost : IHostsRouterCard, IMemoryContext, IDisposable
    {
        public TestRackHost()
        {
            MemoryController = new RackController();
            ReaderWriter = new ReaderWriter(this);
        }

        public RackController MemoryController { get; }

        public Card041 RouterCard { get; private set; }

        public ReaderWriter ReaderWriter { get; }

        public TestOperatingLevel Level { get; } = new TestOperatingLevel();

        public IProvidesOperatingLevel OperatingLevel => Level;

        public SeverityTraceSource Trace { get; } = new SeverityTraceSource("Tests.RouterCard");

        public Encoding TextEncoding => Encoding.Unicode;

        public uint BlockSize => 0x400;

        public uint BlockOffset => 0;

        MemoryController IMemoryContext.MemoryController => MemoryController;

        public IDaisyChainable DaisyChainElement => null;

        public Card041 Build(Configuration configuration)
        {
            return RouterCard = new Card041(this, configuration);
        }

        /// <summary>
        /// The rack writes words from an address; the host hands the changed window to the card, as
        /// a stage box driver does, and answers whether the card took it.
        /// </summary>
        public bool RackWrites(uint address, params ushort[] words)
        {
            MemoryController.UpdateMemory(0, (int)address, words.Length, MemoryController.Stamp(words));
            var memory = MemoryController.GetMemory(0, 0, PRIRORA.IODevice.Memory.MemoryController.MemorySize);
            return RouterCard.HandleMemoryChanged(new MemoryWindow(memory, address, (uint)words.Length), address);
        }

        public ushort Word(uint address) => ReaderWriter.ReadMemory(address);

        public string Name(uint address) => ReaderWriter.ConvertWordsToString(
            Enumerable.Range(0, 10).Select(i => Word(address + (uint)i)).ToArray());

        public void Dispose()
        {
            RouterCard?.Dispose();
        }

        /// <summary>
        /// The memory image of a rack with cards of the given type codes in its two slots: rack
        /// type 0x41, rack id 3, firmware 0x0102, the cards' firmware 0x0201 and 0x0301.
        /// </summary>
        public static ushort[] Image(int firstCardType = 19, int secondCardType = 35)
        {
            var words = new ushort[830];
            words[0] = 0x41;
            words[1] = 3;
            words[8] = 0x0102;
            words[9] = (ushort)firstCardType;
            words[10] = 0x0201;
            words[11] = (ushort)secondCardType;
            words[12] = 0x0301;
            return words;
        }

        /// <summary>Runs an action with the process on a console, where it talks to the DSP.</summary>
        public static void OnAConsole(Action action)
        {
            var platform = ProcessUtil.HardwarePlatform;
            ProcessUtil.SetHardwarePlatform(HardwarePlatform.TempestConsole);
            try
            {
                action();
            }
            finally
            {
                ProcessUtil.SetHardwarePlatform(platform);
            }
        }
    }
}
