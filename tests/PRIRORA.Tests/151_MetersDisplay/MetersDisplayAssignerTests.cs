using System;
using System.Linq;
using System.Reflection;
using MetersDisplay;
using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils;
using PRIRORA.RalneRen.Platform.ConsoleHardwareConfiguration;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.MetersDisplay
{
    /// <summary>
    /// The meters display's own assigner, in a domain of its own (a process has one assigner).
    /// </summary>
    public sealed class MetersDisplayAssignerScenarios : MarshalByRefObject
    {
        private sealed class LoopbackProvider : IHostNetworkInfoProvider
        {
            public string RegisterForIpAddressChanges(EventHandler<IpAddressChangeEventArgs> args) => "127.0.0.1";
        }

        private static readonly Lazy<MetersDisplayAssignerScenarios> s_remote = new Lazy<MetersDisplayAssignerScenarios>(() =>
        {
            var domain = AppDomain.CreateDomain("151 meters display assigner", null, AppDomain.CurrentDomain.SetupInformation);
            return (MetersDisplayAssignerScenarios)domain.CreateInstanceAndUnwrap(typeof(MetersDisplayAssignerScenarios).Assembly.FullName, typeof(MetersDisplayAssignerScenarios).FullName);
        });

        public static MetersDisplayAssignerScenarios Remote => s_remote.Value;

        public MetersDisplayAssignerScenarios()
        {
            ProcessUtil.SetSoftwarePlatform(SoftwarePlatform.Linux);
            if (Singleton<HostNetworkInfo>.Instance.GetMainIpAddress() == null)
            {
                Singleton<HostNetworkInfo>.Instance.InitialiseFromHostProvider(new LoopbackProvider());
            }
            GC.KeepAlive(new MetersDisplayAssigner());
        }

        public override object InitializeLifetimeService() => null;

        /// <summary>
        /// Assigns a new local control to a function at the location; says whether it got assigned.
        /// </summary>
        public bool AssignLocalControlToFunctionAt(AssignerFunctionLocation location)
        {
            var control = new EventAssignerControl("Button.151", AssignerRegularity.PerConsole, 0, (int)location);
            Assigner.TheAssigner.AssignById(control, new NetworkFunctionId("Remote.151", AssignerRegularity.PerConsole, 0, 0, location));
            return control.FunctionAssigned;
        }

        /// <summary>
        /// Builds the groups as the start does; says whether a strip's expansion toggle (its group's fifth slot) and the
        /// master selected path block, through which the select switches and the master select button press, got their
        /// functions.
        /// </summary>
        public bool ExpansionAndMasterSelectAreAssigned()
        {
            MenuTypeSymbolSite.TogglePlugin();
            var toggle = new EventAssignerControl("MetersDisplay.ToggleExpansion", AssignerRegularity.PerConsole, 1, 0);
            Assigner.TheAssigner.AssignById(toggle, Singleton<GroupManager>.Instance.FindFunctionGroup(new FunctionGroupId("MetersDisplayFunctions", AssignerRegularity.PerChan, 1, 0)).GetFunctionIds().ElementAt(4));
            var tiles = new[] { new TileConfig(TileType.LiveChannel, "0171", 0, 2, AssignerRegularity.PerBay, 0, "Fader Tile 1") };
            ConsoleHardwareConfigStore.GenerateHardwareConfigurationFile(PhysicalModel.L100, tiles, new[] { new ScreenConfig(ScreenType.Main, 0, 2) }, 0x0171);
            ConsoleHardwareConfigStore.LoadHardwareConfigFile();
            var block = (AssignableControl)typeof(MasterSelectedPathBlock).GetField("pathBlockControl", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(MasterSelectedPathBlock.GetBlock());
            return toggle.FunctionAssigned && block.FunctionAssigned;
        }
    }

    [Collection("HostNetwork")]
    public class MetersDisplayAssignerTests
    {
        [Fact]
        public void TheSurfacesFunctionsAreReachedThroughItsClient()
        {
            Assert.True(MetersDisplayAssignerScenarios.Remote.AssignLocalControlToFunctionAt(AssignerFunctionLocation.ControlSurface));
        }
    }

    [Collection("ConsoleHardwareConfig")]
    public class MetersDisplayFrontPanelTests
    {
        [Fact]
        public void TheStripsExpansionAndTheMasterSelectReachTheFrontPanelsFunctions()
        {
            // Only the front panel makes "MeterExpanded" (FrontPanelApp) and "MasterSelectedPath" (its start); the display
            // reaches them through its front panel client.
            Assert.True(MetersDisplayAssignerScenarios.Remote.ExpansionAndMasterSelectAreAssigned());
        }
    }
}
