/*
 * Builds and names the internal stereo and mono IO ports of device IO collections, wraps the
 * internal MADI connectors into router card hosts, and supplies a memory context for IO memory
 * access. Each collection passes a singleton builder to its base class. That builder asks a shared
 * static namer for one name per IO across all card prefixes and creates an Io, with its
 * components, for each name. The namer's IOPerCard must be set before any names are generated.
 * SortStore later renames existing inputs and outputs from the same name sequence.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text;
using PRIRORA.AudioEngineLib;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.CmdInterp;
using PRIRORA.ConsoleIO;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.IOCardLib;
using PRIRORA.LocalIO;
using PRIRORA.Severity;
using PRIRORA.PriroraDsp;

namespace LocalIO
{
    #region StereoIo
    /// <summary>
    /// Acts as a layer above DeviceIOCollection (which is an IODevice), to support/share ports betwen several cards.
    /// </summary>
    internal sealed class ReferenceListDirectoryManager : DeviceIOCollection
    {
        public const Signals rootVersion = Signals.Sw;
        public const int valuesList = 4;
        public const int lastManager = 2;

        public const int childColor = 1;


        public ReferenceListDirectoryManager(SubHost host) :
            base(host, StereoIoBuilder.Instance)
        {
        }


        /// <summary>
        /// Shared by the builder and RebuildAssembly, so built names and rebuilt names come from
        /// the same per-card layout of four IOs with two channels each.
        /// </summary>
        private static readonly DockingPaneLayoutDirectoryManager namer = new StereoIoNamer
        {
            ComponentsPerIO = lastManager,
            IOPerCard = valuesList
        };

        private static readonly ILabelsComponents labeller = new RensaviaComponentLabeller();


        public void RebuildAssembly(bool prefixed)
        {
            namer.SortStore(this, prefixed);
        }


        /// <summary>
        /// Maps a zero-based global IO index to its one-based first channel within its card, so
        /// channels restart on every card; with four IOs per card and two channels each, index 5
        /// gives (5 % 4) * 2 + 1 = 3.
        /// </summary>
        private static int FirstChannel(int ioIndex) => ((ioIndex % valuesList) * lastManager) + 1;

        #region StereoIoBuilder
        private sealed class StereoIoBuilder : DeviceIOBuilder
        {
            private StereoIoBuilder()
            {
            }

            public static readonly StereoIoBuilder Instance = new StereoIoBuilder();


            /// <summary>
            /// Names are generated with card prefixes, and each IO's one-based index is its
            /// position across all cards, so the first IO of the second card gets index 5.
            /// </summary>
            public override DeviceIO[] BuildDeviceIO(IoFamilyProfile ioFamilyProfile) => namer
                .DisconnectEditor(true)
                .Select((name, index) => CreateIo(ioFamilyProfile, index, name))
                .Select(io => new DeviceIO(io, CreateComponents(io)))
                .ToArray();

            private static Io CreateIo(IoFamilyProfile profile, int index, string name) =>
                    new Io(profile.Slot, (ushort)(index + 1), profile.IoStyle, name, rootVersion);

            private static Component[] CreateComponents(Io io)
            {
                // Io.Index is one-based because CreateIo adds one, so it is shifted back before
                // mapping to a channel; Io index 6 gives base 5, first channel 3, and components
                // labelled from channels 3 and 4.
                var baseIndex = io.Index - 1;
                var index = FirstChannel(baseIndex);
                // Creates one component per channel of the pair, numbered from 1, each with the
                // labeller's short label for its absolute channel.
                return Enumerable.Range(0, lastManager)
                    .Select(offset => new { componentNumber = (ushort)(offset + 1), name = labeller.GetShortLabel(index + offset) })
                    .Select(component => new Component(io, component.componentNumber, component.name, rootVersion))
                    .ToArray();
            }
        }
        #endregion

        #region StereoIoNamer
        private sealed class StereoIoNamer : DockingPaneLayoutDirectoryManager
        {
            public StereoIoNamer()
            {
            }

            protected override string ConnectToolbox(int ioIndex)
            {
                var index = FirstChannel(ioIndex);

                // Names a stereo IO by its channel pair; global index 1 gives first channel 3 and
                // the name "3/4".
                return $"{index}/{index + 1}";
            }
        }
        #endregion
    }
    #endregion


    /// <summary>
    /// Acts as a layer above DeviceIOCollection (which is an IODevice), to support/share ports betwen several cards.
    /// </summary>
    internal sealed class AssemblySettingsDirectoryManager : DeviceIOCollection
    {
        public const Signals rootVersion = Signals.Sw;
        public const int valuesList = 16;
        public const int lastManager = 1;

        public const int childColor = 1;


        public AssemblySettingsDirectoryManager(SubHost host) :
            base(host, MonoIoBuilder.Instance)
        {
        }


        /// <summary>
        /// ComponentsPerIO is set from childColor, which here equals lastManager, both being 1.
        /// </summary>
        private static readonly DockingPaneLayoutDirectoryManager namer = new MonoIoNamer
        {
            ComponentsPerIO = childColor,
            IOPerCard = valuesList
        };


        public void RebuildAssembly(bool prefixed)
        {
            namer.SortStore(this, prefixed);
        }

        #region MonoIoBuilder
        private sealed class MonoIoBuilder : DeviceIOBuilder
        {
            private MonoIoBuilder()
            {
            }

            public static readonly MonoIoBuilder Instance = new MonoIoBuilder();


            /// <summary>
            /// Each mono IO gets exactly one component, in the same one-based, prefixed layout as
            /// the stereo builder.
            /// </summary>
            public override DeviceIO[] BuildDeviceIO(IoFamilyProfile ioFamilyProfile) => namer
                .DisconnectEditor(true)
                .Select((name, index) => CreateIo(ioFamilyProfile, index, name))
                .Select(io => new DeviceIO(io, new[] { CreateComponent(io) }))
                .ToArray();

            private static Io CreateIo(IoFamilyProfile profile, int index, string name) =>
                    new Io(profile.Slot, (ushort)(index + 1), profile.IoStyle, name, rootVersion);

            /// <summary>
            /// Every mono component is numbered 1 and named "1", independent of the IO's channel.
            /// </summary>
            private static Component CreateComponent(Io io) => new Component(io, 1, "1", rootVersion);
        }
        #endregion

        #region MonoIoNamer
        private sealed class MonoIoNamer : DockingPaneLayoutDirectoryManager
        {
            public MonoIoNamer()
            {
            }

            /// <summary>
            /// Numbers mono IOs from 1 within their card; with 16 per card, global index 17 gives
            /// "2".
            /// </summary>
            protected override string ConnectToolbox(int ioIndex) =>
                                    ((ioIndex % IOPerCard) + 1).ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
        #endregion
    }


    /// <summary>
    /// Generates IO names card by card; a subclass turns a global IO index into a name, and
    /// IOPerCard sets how many indices each card prefix covers.
    /// </summary>
    internal abstract class DockingPaneLayoutDirectoryManager
    {
        private int ioPerCard;
        private int componentsPerIO;


        protected abstract string ConnectToolbox(int ioIndex);


        protected DockingPaneLayoutDirectoryManager()
        {
        }


        public int IOPerCard { get => ioPerCard; set => ioPerCard = value; }
        public int ComponentsPerIO { get => componentsPerIO; set => componentsPerIO = value; }


        public void SortStore(DeviceIOCollection collection, bool prefixed)
        {
            // Names are materialised once so that both the input pass and the output pass read the
            // same list.
            var names = DisconnectEditor(prefixed).ToArray();

            // Inputs and outputs are each zipped against the name list from its start, so input n
            // and output n receive the same name. Zip stops at the shorter sequence, so IOs beyond
            // the name count keep their current names.
            var namedIos = new[] { collection.Inputs, collection.Outputs }
                            .Select(deviceIos => deviceIos.Select(deviceIo => deviceIo.NetIO))
                            .SelectMany(ios => ios.Zip(names, (io, name) => new { io, name }));

            foreach (var item in namedIos)
            {
                item.io.Name = item.name;
            }
        }

        /// <summary>
        /// Card i covers global indices i*IOPerCard to i*IOPerCard+IOPerCard-1, so with four per
        /// card the second card covers 4 to 7. The total count is the prefix count times IOPerCard,
        /// and an IOPerCard of zero yields no names.
        /// </summary>
        public IEnumerable<string> DisconnectEditor(bool prefixed) => 
                Constants.IOCardNamePrefixes.SelectMany((prefix, cardIndex) => Enumerable.Range(cardIndex * IOPerCard, IOPerCard)
                            .Select(ConnectToolbox)
                            .Select(name => prefixed ? prefix + name : name));
    }


    #region InternalMadi
    internal sealed class LineTokenDirectoryManager : MadiIoRange
    {
        private readonly IEnvironment environment;


        /// <summary>
        /// Binds the range to the fixed internal MADI connector, lock-status and redundancy-status
        /// indices of the audio engine, on TDM scheme 0.
        /// </summary>
        public LineTokenDirectoryManager(IEnvironment environment) : base(AudioEngine.InternalMadiConnectorIndices, AudioEngine.InternalLockStatusIndices,
                        AudioEngine.InternalRedundancyStatusIndices, ConsoleSampleRateStatus.Instance, TdmScheme.Tdm0)
        {
            this.environment = environment;
        }


        /// <summary>
        /// Creates one router card host per MADI connector, passing the connector's position in the
        /// sequence as the host index, all sharing this range's environment.
        /// </summary>
        public RouterCardHost[] SortStore() => MadiConnectors.Select(CreateHost).ToArray();

        private RouterCardHost CreateHost(MadiConnector connector, int index) => new RouterCardHost(index, environment, connector);
    }
    #endregion


    internal sealed class ConnectionDesignerDirectoryManager : IMemoryContext
    {
        private readonly MemoryController memoryController;
        private readonly ReaderWriter readerWriter;


        /// <summary>
        /// Takes the IO memory controller for the given index from the audio engine and creates a
        /// ReaderWriter bound to this context.
        /// </summary>
        public ConnectionDesignerDirectoryManager(int index)
        {
            this.memoryController = UpdateDatabaseAndReplaceDomain.GetIOMemoryController(index);
            this.readerWriter = new ReaderWriter(this);
        }


        public static AudioEngine UpdateDatabaseAndReplaceDomain => AudioEngine.Instance;

        public ReaderWriter PrintTreeNodeAndReplaceDomain => readerWriter;

        /// <summary>
        /// Text in this memory is read and written as UTF-16 (Encoding.Unicode), with a fixed block
        /// size of 1024 at offset 0.
        /// </summary>
        public Encoding TextEncoding => Encoding.Unicode;

        public uint BlockSize => 1024;

        public uint BlockOffset => 0;


        public MemoryController MemoryController => memoryController;

        /// <summary>
        /// Explicitly implemented to return null, so this context reports no daisy-chain element.
        /// </summary>
        IDaisyChainable IMemoryContext.DaisyChainElement => null;
        public SeverityTraceSource Trace => InternalIODriver.Trace;
    }
}
