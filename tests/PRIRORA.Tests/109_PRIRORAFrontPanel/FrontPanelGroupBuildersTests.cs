using System;
using System.Linq;
using System.Reflection;
using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.FrontPanel.Data.Automation.CueDetails;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using Xunit;
using TheAssigner = PRIRORA.AssignerLib.Assigner;

namespace PRIRORA.Tests.FrontPanel.AssignerConfig
{
    /// <summary>
    /// The front panel's group builders are internal: the tests make them by name, as its group creator does,
    /// and read the groups they leave in the group manager.
    /// </summary>
    public class FrontPanelGroupBuildersTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private static readonly Assembly Part = typeof(CueOptionsViewModel).Assembly;

        private static readonly object BuildLock = new object();

        private static FunctionGroup Build(string builder, string group, AssignerRegularity regularity, int regular)
        {
            lock (BuildLock)
            {
                var id = new FunctionGroupId(group, regularity, regular, 0);
                if (Singleton<GroupManager>.Instance.FindFunctionGroup(id) == null)
                {
                    var type = Part.GetType("PRIRORA.FrontPanel.AssignerConfig." + builder, true);
                    ((GroupBuilder)Activator.CreateInstance(type, true)).BuildGroups();
                }
                return Singleton<GroupManager>.Instance.FindFunctionGroup(id);
            }
        }

        /// <summary>
        /// The path type limits are named as the audio server names them: the regularity's name and the suffix.
        /// </summary>
        [Fact]
        public void ConsoleConfigurationNamesEachPathTypesLimitsAfterItsRegularityOnTheAudioServer()
        {
            var functions = Build("ConsoleConfigurationGroups", "ConsoleConfigurationFunctions", AssignerRegularity.PerConsole, 0)
                .GetFunctionIds().OfType<NetworkFunctionId>().ToList();

            var dryChannels = functions.Single(f => f.Name == AssignerRegularity.PerDryChan + "MaxDspSlaves");
            Assert.Equal(AssignerFunctionLocation.AudioServer, dryChannels.Location);
            Assert.Contains(functions, f => f.Name == "PerMatrixMaxSlaves");
        }

        [Fact]
        public void SoloMetersTakeEachSoloBussGainFromTheAudioServer()
        {
            var functions = Build("SoloMetersGroups", "SoloMetersFunctions", AssignerRegularity.PerMonitorSection, 1)
                .GetFunctionIds().OfType<NetworkFunctionId>().ToList();

            var gains = functions.Where(f => f.Name == "SoloGain").Select(f => f.Regular).Distinct().OrderBy(r => r);
            Assert.Equal(new[] { 1, 2 }, gains);
            Assert.All(functions.Where(f => f.Name == "SoloGain"), f => Assert.Equal(AssignerRegularity.PerSoloBus, f.Regularity));
        }

        [Fact]
        public void SnmpCredentialsAreTransferredFromTheAudioServersSnmpFunctions()
        {
            var functions = Build("GroupBuilders.SnmpTransferCredentialsGroup", "SnmpTransferCredentialsFunctions", AssignerRegularity.PerConsole, 0)
                .GetFunctionIds().OfType<NetworkFunctionId>().ToList();

            Assert.Equal(new[] { "Snmp.Enabled", "Snmp.Username", "Snmp.Privacy", "Snmp.Authentication", "Snmp.PrivProtocol", "Snmp.AuthProtocol" },
                functions.Select(f => f.Name));
            Assert.All(functions, f => Assert.Equal(AssignerFunctionLocation.AudioServer, f.Location));
        }

        /// <summary>
        /// The automation screen's navigator buttons take the cue navigator's functions from the audio server, at the
        /// console regularity where its cue manager makes them.
        /// </summary>
        [Fact]
        public void AutomationScreenNavigatorTakesTheCueNavigatorFromTheAudioServer()
        {
            lock (typeof(TheAssigner))
                if (TheAssigner.TheAssigner == null)
                    new TestAssigner();
            var functions = Build("GroupBuilders.AutomationScreenGroups", "Navigator", AssignerRegularity.PerConsole, 0)
                .GetFunctionIds().OfType<NetworkFunctionId>().ToList();

            var fire = functions.Single(f => f.Name == "Cue Navigator Fire");
            Assert.Equal(AssignerFunctionLocation.AudioServer, fire.Location);
            Assert.Equal(AssignerRegularity.PerConsole, fire.Regularity);
        }

        /// <summary>The cue list's options and controls panels name their switches under the navigator's prefixes.</summary>
        [Fact]
        public void CuePanelsBuildTheirSwitchesUnderTheNavigatorsNames()
        {
            lock (typeof(TheAssigner))
                if (TheAssigner.TheAssigner == null)
                    new TestAssigner();
            var options = new CueOptionsViewModel();
            var controls = new ControlsViewModel();

            options.Load();
            controls.Load();

            Assert.Equal("Navigator.Options.OperationModeTheatre", options.Theatre.ControlId.Name);
            Assert.Equal("Navigator.Controls.UndoFire", controls.Undo.ControlId.Name);
        }
    }
}
