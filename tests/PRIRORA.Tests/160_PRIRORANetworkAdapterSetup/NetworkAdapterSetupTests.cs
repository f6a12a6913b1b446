using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using PRIRORA.AssignerLib;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkAdapterSetup;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Enums;
using PRIRORA.NetworkUtils;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.NetworkAdapterSetup
{
    /// <summary>
    /// The process-wide assigner and adapter detection the part's classes join. Detection runs as on a
    /// PC, which only reads the adapters (under Mono there is no WMI, so none is found).
    /// </summary>
    internal static class AdapterSetupBed
    {
        private sealed class AdapterSetupTestAssigner : LocalAssigner
        {
            public AdapterSetupTestAssigner() : base(100, 100) { }
        }

        private static readonly Lazy<Assigner> s_assigner = new Lazy<Assigner>(() => { lock (typeof(Assigner)) return Assigner.TheAssigner ?? new AdapterSetupTestAssigner(); });

        private static readonly Lazy<bool> s_detected = new Lazy<bool>(() =>
        {
            ProcessUtil.SetSoftwarePlatform(SoftwarePlatform.Linux);
            Singleton<NetworkAdapters>.Instance.DetectAdapters(DetectionScope.LanOnly, ProductHardwarePlatform.PC);
            return true;
        });

        // The part's functions have fixed names: each is made once per process.
        public static readonly Lazy<NetworkAdapterConfig> Config = new Lazy<NetworkAdapterConfig>(() => { Start(); return new NetworkAdapterConfig(); });
        public static readonly Lazy<NetworkAdaptorConfigDiags> Diags = new Lazy<NetworkAdaptorConfigDiags>(() => { Start(); return new NetworkAdaptorConfigDiags(); });
        public static readonly Lazy<TalberenAdapterSelectionFuncs> Selection = new Lazy<TalberenAdapterSelectionFuncs>(() => { Start(); return new TalberenAdapterSelectionFuncs(); });

        private static int s_next;

        public static string Unique(string name) => name + ".160." + Interlocked.Increment(ref s_next);

        public static void Start()
        {
            Assert.NotNull(s_assigner.Value);
            Assert.True(s_detected.Value);
        }

        public static EventAssignerControl ControlFor(FunctionId functionId)
        {
            Start();
            var control = new EventAssignerControl(Unique("Control"), AssignerRegularity.PerConsole, 0, 0);
            s_assigner.Value.AssignById(control, functionId);
            return control;
        }

        public static ValueEventArgs Shown(string functionName)
        {
            var viewer = new PRIRORA.AssignerLib.FunctionViewer.FunctionViewerControl(
                new NetworkFunctionId(functionName, AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here));
            return viewer.Value;
        }

        public static string RunCommands(params string[] lines)
        {
            var oldIn = Console.In;
            var oldOut = Console.Out;
            var output = new StringWriter();
            try
            {
                Console.SetIn(new StringReader(string.Join("\n", lines) + "\n"));
                Console.SetOut(output);
                Singleton<Interp>.Instance.CmdInterpLoop();
            }
            finally
            {
                Console.SetIn(oldIn);
                Console.SetOut(oldOut);
            }
            return output.ToString();
        }
    }

    public class AdapterSetupAssignerFunctionTests
    {
        [Fact]
        public void IpSettingsInputReachesTheHandlerAndOtherInputIsDropped()
        {
            AdapterSetupBed.Start();
            var received = new List<IpSettingsValueEventArgs>();
            var function = new AdapterSetupAssignerFunction(AdapterSetupBed.Unique("AdapterSetup"), AssignerRegularity.PerConsole, 0, 0,
                DisplayAs.DisplayAsUnknown, received.Add);
            var control = AdapterSetupBed.ControlFor(function.Id);

            var settings = new IpSettingsValueEventArgs { ConnectionName = "Lan" };
            control.Send(settings);
            control.Send(new SwitchValueEventArgs(SwitchEventType.Press, 0));

            Assert.Equal(new[] { settings.ConnectionName }, received.ConvertAll(s => s.ConnectionName).ToArray());
        }
    }

    public class GroupedEventSwitchTests
    {
        private static EventSwitchAssignerFunction Switch() =>
            new EventSwitchAssignerFunction(AdapterSetupBed.Unique("Grouped"), AssignerRegularity.PerConsole, 0, 0, null);

        private static LedStatus Led(EventSwitchAssignerFunction function) => ((LedValueEventArgs)function.LastDisplayedValue).LedStatus;

        private static void Send(EventSwitchAssignerFunction function, SwitchEventType type) =>
            AdapterSetupBed.ControlFor(function.Id).Send(new SwitchValueEventArgs(type, 0));

        [Fact]
        public void PressingOneSwitchLightsItAndTurnsTheOthersOff()
        {
            AdapterSetupBed.Start();
            var first = Switch();
            var second = Switch();
            var seen = new List<string>();
            new GroupedEventSwitch((g, e) => seen.Add(e.SwitchFunction.Id.Name), new[] { first, second });

            Assert.Equal(LedStatus.On, Led(first));
            Send(second, SwitchEventType.Press);

            Assert.Equal(new[] { second.Id.Name }, seen.ToArray());
            Assert.Equal(LedStatus.Off, Led(first));
            Assert.Equal(LedStatus.On, Led(second));
        }

        [Fact]
        public void AGroupKeepsOnlyTheFirstLitSwitchOn()
        {
            AdapterSetupBed.Start();
            var first = Switch();
            var second = Switch();
            var third = Switch();
            second.SendToDisplays(LedValueEventArgs.On);
            third.SendToDisplays(LedValueEventArgs.On);

            new GroupedEventSwitch(null, new[] { first, second, third });

            Assert.Equal(new[] { LedStatus.Off, LedStatus.On, LedStatus.Off }, new[] { Led(first), Led(second), Led(third) });
        }

        [Fact]
        public void ACancelledOrReleaseEventChangesNoLed()
        {
            AdapterSetupBed.Start();
            var first = Switch();
            var second = Switch();
            var third = Switch();
            new GroupedEventSwitch((g, e) => e.Cancel = e.SwitchFunction == second, new[] { first, second, third });

            Send(second, SwitchEventType.Press);
            Send(third, SwitchEventType.Release);

            Assert.Equal(new[] { LedStatus.On, LedStatus.Off, LedStatus.Off }, new[] { Led(first), Led(second), Led(third) });
        }
    }

    public class NetworkSettingsTests
    {
        [Theory]
        [InlineData("192.168.1.20", true)]
        [InlineData(" +1.2.3.4", true)]
        [InlineData("192.168.1.256", false)]
        [InlineData("192.168.1", false)]
        [InlineData("192.168.1.x", false)]
        [InlineData("", false)]
        public void AnAddressIsValidOnlyAsFourOctetsFrom0To255(string address, bool valid)
        {
            Assert.Equal(valid, NetworkSettings.IpAddrStringIsValid(address));
        }

        [Fact]
        public void NoInterfaceIsFoundForAMissingMacAddress()
        {
            Assert.Null(NetworkSettings.GetNetInterface(null));
        }
    }

    public class NetworkAdapterConfigTests
    {
        [Fact]
        public void OffAConsoleTheSettingsFunctionsStayClearedAndIgnoreInput()
        {
            Assert.False(ProcessUtil.IsOnAConsole || ProcessUtil.IsInDevelopmentMode || ProcessUtil.PretendOnAConsole);
            Assert.NotNull(AdapterSetupBed.Config.Value);

            AdapterSetupBed.ControlFor(new FunctionId(NetworkAdapterConfig.ConnectivityIpAddrFuncName, AssignerRegularity.PerConsole, 0, 0))
                .Send(new TextValueEventArgs("not an address"));

            Assert.Equal("", ((TextValueEventArgs)AdapterSetupBed.Shown(NetworkAdapterConfig.ConnectivityIpAddrFuncName)).TxtValue);
        }
    }

    public class TalberenAdapterSelectionFuncsTests
    {
        [Fact]
        public void AChosenAdapterNameIsEchoedBackToTheSelection()
        {
            Assert.NotNull(AdapterSetupBed.Selection.Value);

            AdapterSetupBed.ControlFor(new FunctionId("Lan AdapterSelection", AssignerRegularity.PerConsole, 0, 0))
                .Send(new TextValueEventArgs("Ethernet 2"));

            Assert.Equal("Ethernet 2", ((TextValueEventArgs)AdapterSetupBed.Shown("Lan AdapterSelection")).TxtValue);
        }
    }

    [Collection("Console")]
    public class NetworkAdapterDiagTests
    {
        [Fact]
        public void TheShowCommandPrintsTheAdaptersConfiguration()
        {
            AdapterSetupBed.Start();
            string levelName = AdapterSetupBed.Unique("AdapterDiag").Replace(".", "");
            CmdLevel level = Singleton<Interp>.Instance.FindOrAddLevel(levelName, "Adapter diagnostics under test.");
            new NetworkAdapterDiag(Singleton<NetworkAdapters>.Instance.GetAdapterConfig(NetAdapterId.Lan), level);

            string output = AdapterSetupBed.RunCommands(levelName + ".Lan.SHOW");

            Assert.Contains("Adapter type : Lan", output);
        }
    }
}
