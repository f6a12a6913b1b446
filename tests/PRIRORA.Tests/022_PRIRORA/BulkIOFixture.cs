using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.Diagnostics;
using PRIRORA.CmdInterp;
using PRIRORA.DspIO;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.Madi;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Tests.RoutingEngine;
using PRIRORA.UtilsLib;

namespace PRIRORA.Tests.BulkIO
{
    /// <summary>The DSP card's I/O as the audio engine indexes it; its uIds start past other tests' cards.</summary>
    internal sealed class TestInput : CoreInput
    {
        public TestInput(int uId) : base(uId)
        {
        }

        public override int OutputSlot => IsConnected ? ConnectedSlotIndex : DefaultOutputSlot;

        public override int DefaultOutputSlot => -1;
    }

    internal sealed class TestOutput : CoreOutput
    {
        public TestOutput(int uId) : base(uId)
        {
        }

        public override int InputRoute { get; protected set; }

        public override bool ResetInputRoute() => false;
    }

    /// <summary>A MADI connector's memory controller; what the port writes is kept, as the device would.</summary>
    internal sealed class TestMemoryController : MemoryController
    {
        public TestMemoryController(int index) : base(index, 2)
        {
        }

        protected override void SendValidatedData(int daisyChainIndex, int address, ushort[] data)
        {
        }
    }

    /// <summary>The audio engine's DSP card: its indexed I/O and a memory controller per MADI connector.</summary>
    internal sealed class TestDspCard : IHasIndexedIO, IHasMemoryControllers
    {
        private const int UIdBase = 0x4000;
        private readonly Dictionary<int, TestInput> inputs = new Dictionary<int, TestInput>();
        private readonly Dictionary<int, TestOutput> outputs = new Dictionary<int, TestOutput>();
        private readonly Dictionary<int, TestMemoryController> controllers = new Dictionary<int, TestMemoryController>();

        public TestInput Input(int index)
        {
            if (!inputs.TryGetValue(index, out var input))
                inputs.Add(index, input = new TestInput(UIdBase + index));
            return input;
        }

        public TestOutput Output(int index)
        {
            if (!outputs.TryGetValue(index, out var output))
                outputs.Add(index, output = new TestOutput(UIdBase + index));
            return output;
        }

        public CoreInput[] GetIndexedInputs(int startIndex, int count) => Enumerable.Range(startIndex, count).Select(Input).ToArray<CoreInput>();

        public CoreOutput[] GetIndexedOutputs(int startIndex, int count) => Enumerable.Range(startIndex, count).Select(Output).ToArray<CoreOutput>();

        public int NumberOfControllers => controllers.Count;

        public MemoryController GetIOMemoryController(int index)
        {
            if (!controllers.TryGetValue(index, out var controller))
                controllers.Add(index, controller = new TestMemoryController(index));
            return controller;
        }
    }

    internal sealed class TestSampleRateStatus : SampleRateStatus
    {
        public void Set(SampleRate sampleRate) => SampleRate = sampleRate;
    }

    internal sealed class TestEnvironment : IEnvironment
    {
        public Container Services { get; } = new Container();
    }

    /// <summary>The program's I/O command level, under which BulkIO adds its DEVice level.</summary>
    [Export(typeof(IProvidesBulkIoCmdLevel))]
    internal sealed class TestIoCmdLevel : IProvidesBulkIoCmdLevel
    {
        public CmdLevel CmdLevel => Singleton<Interp>.Instance.FindOrAddLevel("IO", "Commands relating to I/O.");
    }

    /// <summary>
    /// BulkIO and MADI as the program joins them, once per process (the port range registry closes
    /// once): the audio engine's DSP card at 48 kHz with its MADI connectors 40 to 45; range 1, a
    /// generic range of connectors 40 and 41 (a redundant pair), and range 2, a MADI buffer card of
    /// connectors 42 to 45; every port integrated into the device environment on the local sub-host,
    /// the ranges registered and fitted, and the MEF parts of both assemblies composed: the device
    /// manager, the DEVice commands, the local MADI terminals and the generic MADI device driver.
    /// </summary>
    internal static class BulkIOFixture
    {
        public static readonly TestDspCard DspCard = new TestDspCard();
        public static readonly TestSampleRateStatus CardRate = new TestSampleRateStatus();
        public static readonly TestEnvironment Environment = new TestEnvironment();
        public static readonly CompositionContainer Container;
        public static readonly DeviceManager Devices;
        public static readonly MadiConnector[] Connectors;
        public static readonly GenericMadiPortRangeDriver Range;
        public static readonly MadiBufferCardDriver BufferCard;
        public static readonly MadiPortsSignalLockStatusListener LockListener;
        public static readonly MadiPortsRedundancyController PortsRedundancy;

        static BulkIOFixture()
        {
            CardRate.Set(PRIRORA.NetworkTypes.SampleRate.Rate48000);
            var router = RoutingFixture.Router;
            DspSignalRouter.Instance.ToString();
            Container = new CompositionContainer(new AggregateCatalog(
                new AssemblyCatalog(typeof(DeviceManager).Assembly),
                new AssemblyCatalog(typeof(MadiBufferCardDriver).Assembly),
                new TypeCatalog(typeof(TestIoCmdLevel))));
            Container.ComposeExportedValue<IEnvironment>(Environment);
            Environment.Services.Register(NetManager.Instance);
            Environment.Services.Register(DspIoRegistry.Instance);
            Environment.Services.Register(router);
            Environment.Services.Register(RoutingFixture.StaticNodes);
            Environment.Services.Register(Container.GetExportedValue<ILooksUpLocalHostTdmTerminals>());

            Devices = Container.GetExportedValue<DeviceManager>();
            Container.GetExportedValues<PRIRORA.UtilsLib.Composition.IServerBootstrapComponent>().ToArray();
            Container.GetExportedValues<PRIRORA.UtilsLib.Platform.Composition.IServerBootstrapComponent>().ToArray();

            Connectors = MadiConnector.CreateRange(Enumerable.Range(40, 6), Enumerable.Range(0, 6), Enumerable.Range(0, 6), CardRate, DspCard, DspCard);
            Range = new GenericMadiPortRangeDriver("Stage", 0, Connectors.Take(2), AssignerRegularity.PerMadiCard, "MADI");
            BufferCard = new MadiBufferCardDriver(1, Connectors.Skip(2));
            var local = (Host)NetManager.Instance.Domains.GetDomain(new Address(NetManager.Instance.LocalId));
            // The local host's sub host of that index: the one the program's sub host lookup registered, if asked already.
            var subHost = PRIRORA.Tests.RoutingEngine.RoutingFixture.LocalSubHost(local, 0x22, "BulkIO");
            foreach (var port in Range.MadiPorts.Concat(BufferCard.MadiPorts))
                port.IntegrateIntoEnvironment(Environment, subHost);
            var index = 0;
            foreach (var port in Range.PrimaryMadiPortDrivers.Concat(BufferCard.PrimaryMadiPortDrivers))
            {
                port.IndexInRange = index++;
                port.NameWithinRange = index.ToString();
            }
            MadiPortRangeDriversRegistry.Instance.RegisterMadiPortRangeDrivers(new MadiPortRangeDriver[] { Range, BufferCard }, subHost);
            Range.IsFitted = true;
            BufferCard.IsFitted = true;
            Range.IsActive = true;
            BufferCard.IsActive = true;
            MadiPortRangeDriversRegistry.Instance.CloseRegistration();
            LockListener = new MadiPortsSignalLockStatusListener();
            LockListener.SignalLockUpdateHandler.StatusCount = 6;
            PortsRedundancy = new MadiPortsRedundancyController();
        }

        public static MainDspCorePrimaryMadiPortDriver Port(int range, int port) =>
            (MainDspCorePrimaryMadiPortDriver)(range == 1 ? Range : (MadiPortRangeDriver)BufferCard).GetPrimaryMadiPort((uint)(port - 1));

        public static string Type(params string[] lines) => CmdInterp.InterpTests.RunLines(interp => interp.CmdInterpLoop(), lines);
    }
}
