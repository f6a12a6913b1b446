using System;
using System.Linq;
using MetersDisplay;
using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UIConfig;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.MetersDisplay
{
    /// <summary>
    /// The meters display's groups, as its start builds them (MenuTypeSymbolSite), read against the ids its data
    /// root (ConfigScopeSymbolSite) assigns.
    /// </summary>
    public class MetersDisplayGroupsTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private static readonly Lazy<bool> s_built = new Lazy<bool>(() =>
        {
            ProcessUtil.SetSoftwarePlatform(SoftwarePlatform.Linux);
            lock (typeof(Assigner))
            {
                if (Assigner.TheAssigner == null)
                    new TestAssigner();
            }
            MenuTypeSymbolSite.TogglePlugin();
            return true;
        });

        private static GroupManager Groups
        {
            get
            {
                Assert.True(s_built.Value);
                return Singleton<GroupManager>.Instance;
            }
        }

        [Fact]
        public void TheGroupsTheDataRootAssignsAreBuilt()
        {
            Assert.Equal(5, Groups.FindControlGroup(new ControlGroupId("MasterMeterDisplayControls", AssignerRegularity.PerMaster, 0, 0)).NumControls);
            Assert.Equal(5, Groups.FindFunctionGroup(new FunctionGroupId("MasterMeterDisplayFunctions", AssignerRegularity.PerMaster, 0, 0)).NumFunctions);
            Assert.NotNull(Groups.FindControlGroup(new ControlGroupId("GlobalMeterDisplayControls", AssignerRegularity.PerMaster, 0, 0)));
            Assert.NotNull(Groups.FindFunctionGroup(new FunctionGroupId("GlobalMeterDisplayFunctions", AssignerRegularity.PerMaster, 0, 0)));
            Assert.NotNull(Groups.FindControlGroup(new ControlGroupId("MetersDisplayScreen", AssignerRegularity.PerMaster, 0, 0)));
            Assert.NotNull(Groups.FindFunctionGroup(new FunctionGroupId("MetersDisplayScreenFunctions", AssignerRegularity.PerConsole, 0, 0)));
            Assert.NotNull(Groups.FindFunctionGroup(new FunctionGroupId("BlankMetersDisplayFunction", AssignerRegularity.NotSet, 0, 0)));
            Assert.Equal(5, Groups.FindControlGroup(new ControlGroupId("MetersDisplayControls", AssignerRegularity.PerConsole, 12, 0)).NumControls);
        }

        [Fact]
        public void AStripsLinkModeIsTheFrontPanelsAndItsSelectSwitchIsMadeHere()
        {
            var strip = Groups.FindFunctionGroup(new FunctionGroupId("GlobalStripFunctions", AssignerRegularity.PerConsole, 3, 0)).GetFunctionIds().Cast<NetworkFunctionId>().ToList();
            Assert.Equal(new[] { "PathLink.Mode", "MetersDisplayFunctions.SelectSwitch" }, strip.Select(f => f.Name));
            Assert.Equal(AssignerFunctionLocation.FrontPanel, strip[0].Location);
            Assert.Equal(AssignerFunctionLocation.Here, strip[1].Location);
            Assert.Equal(3, strip[1].Regular);
        }

        [Fact]
        public void APathWithAMeterShowsItAndAVcaKeepsItsSlotsEmpty()
        {
            var channel = Groups.FindFunctionGroup(new FunctionGroupId("MetersDisplayFunctions", AssignerRegularity.PerChan, 1, 0)).GetFunctionIds().ToList();
            var meter = Assert.IsType<NetworkFunctionId>(channel[0]);
            Assert.Equal("Meter", meter.Name);
            Assert.Equal(AssignerFunctionLocation.AudioServer, meter.Location);
            Assert.Equal(GroupBuilder.LedOnId, channel[1]);

            var vca = Groups.FindFunctionGroup(new FunctionGroupId("MetersDisplayFunctions", AssignerRegularity.PerVca, 1, 0)).GetFunctionIds().ToList();
            Assert.Equal(GroupBuilder.NoFunctionId, vca[0]);
            Assert.Equal(GroupBuilder.LedOffId, vca[1]);
        }

        [Fact]
        public void EveryPathsMeterIsAskedWhereOneOfTheAssignersClientsServesIt()
        {
            // The first slot of each path's function group, where the path has a meter.
            var meters = PathRegularityConfig.AllPathRegularities.Where(regularity => PathRegularityConfig.HasMeter(regularity, true))
                .Select(regularity => Assert.IsType<NetworkFunctionId>(Groups.FindFunctionGroup(new FunctionGroupId("MetersDisplayFunctions", regularity, 1, 0)).GetFunctionIds().First()))
                .ToList();
            Assert.NotEmpty(meters);
            Assert.All(meters, meter => Assert.Equal("Meter", meter.Name));

            // The audio server makes every path's "Meter" (013's TeltanexDesigner); the display's assigner reaches it there.
            Assert.All(meters, meter => Assert.Equal(AssignerFunctionLocation.AudioServer, meter.Location));
            Assert.True(MetersDisplayAssignerScenarios.Remote.AssignLocalControlToFunctionAt(AssignerFunctionLocation.AudioServer));
        }
    }
}
