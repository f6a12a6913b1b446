using System;
using System.Linq;
using System.Reflection;
using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.FrontPanel.Data.Automation.CueDetails;
using PRIRORA.FrontPanel.Shared.AssignerConfig;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform.ConsoleHardwareConfiguration;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
using PRIRORA.UIConfig;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.FrontPanel.AssignerConfig
{
    /// <summary>
    /// The bays' and the strips' function panel group builders, run after the shared functions as the group creator runs
    /// them.
    /// </summary>
    [Collection("ConsoleHardwareConfig")]
    public class BayGroupsTests
    {
        private static readonly FieldInfo s_theAssigner = typeof(Assigner).GetField("_theAssigner", BindingFlags.NonPublic | BindingFlags.Static);
        private static readonly FieldInfo s_theSettingsViewer = typeof(PRIRORA.RalneRen.Platform.SettingsViewer.PhysicalModelSettingViewer).GetField("sm_TheSettingsViewer", BindingFlags.NonPublic | BindingFlags.Static);
        private static readonly FieldInfo s_theViewer = typeof(PathNumMapViewer).GetField("s_theViewer", BindingFlags.NonPublic | BindingFlags.Static);

        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        static BayGroupsTests()
        {
            ProcessUtil.SetSoftwarePlatform(SoftwarePlatform.Linux);
        }

        /// <summary>
        /// The bay popup's control group stands where the selected path assigner looks it up, with the lock button the
        /// channel details view model builds, and a channel's bay popup functions put the bus lock in its slot. The
        /// start's fast setup linking assignment, made once the window renders, finds the control group built for it
        /// (its assigner throws on a missing group, and every first assignment after it is lost).
        /// </summary>
        [Fact]
        public void TheBayPopupGroupsHoldTheChannelDetailsControlsAndTheBusLock()
        {
            BuildAfterTheSharedFunctions("BayGroups", groups =>
            {
                ControlGroup popup = groups.FindControlGroup(new ControlGroupId("BayPopup", AssignerRegularity.PerChan, 1, 0));
                Assert.Equal("BayLockButton", popup.GetControlIds().First().Name);
                Assert.Equal(2, popup.NumControlGroups);
                FunctionGroup functions = groups.FindFunctionGroup(new FunctionGroupId("BayPopupFunctions", AssignerRegularity.PerChan, 1, 0));
                Assert.Equal("BayBusLock", functions.GetFunctionIds().First().Name);
                Assert.Equal(2, functions.NumFunctionGroups);
                typeof(CueOptionsViewModel).Assembly.GetType("PRIRORA.FrontPanel.FrontPanelInitialAssignments", true)
                    .GetMethod("MakeInitialPathLinkFastSetupAssignments", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            });
        }

        /// <summary>
        /// The strip function panel pages every bus that 244's shipped settings route strips to: each gets a
        /// section on a channel's panel (a bus kind the panel cannot page would stop the builder on its assert).
        /// </summary>
        [Fact]
        public void TheStripFunctionPanelPagesEveryBusTheSettingsRouteTo()
        {
            BuildAfterTheSharedFunctions("StripFPFunctionsGroups", groups =>
            {
                Assert.NotEmpty(PathRegularityConfig.AllBusRoutingDestRegularities);
                foreach (var bus in PathRegularityConfig.AllBusRoutingDestRegularities)
                    Assert.NotNull(groups.FindFunctionGroup(new FunctionGroupId("StripFPSection." + bus, AssignerRegularity.PerChan, 1, 0)));
            });
        }

        /// <summary>
        /// A strip's fader panel asks its fader gain and mute at the audio server, at the ids the audio server's
        /// fader block makes them for the strip's path.
        /// </summary>
        [Fact]
        public void AStripsFaderGainAndMuteAskTheAudioServersFaderBlockFunctions()
        {
            BuildAfterTheSharedFunctions("GroupBuilders.StripGroups", groups =>
            {
                // Input channel 5's fader block, as the audio server's path builder makes it (013's DirectoryInvoker).
                Activator.CreateInstance(typeof(PRIRORA.AudioServer.OscControl.ConsoleOscIpAddressAssignerFunction).Assembly.GetType("AudioServer.DirectoryInvoker", true),
                    AssignerRegularity.PerChan, 5, AutoSection.Fader, 0.0, true, true, null, LedColourType.Black, false, false);
                FunctionGroup faderPanel = groups.FindFunctionGroup(new FunctionGroupId("StripFunctions.FaderPanel", AssignerRegularity.PerChan, 5, 0));
                foreach (string name in new[] { "FaderGain", "FaderMute" })
                {
                    var id = Assert.IsType<NetworkFunctionId>(faderPanel.GetFunctionIds().First(f => f.Name == name));
                    Assert.Equal(AssignerFunctionLocation.AudioServer, id.Location);
                    Assert.NotNull(((IAssignerInternals)Assigner.TheAssigner).FindFunctionLocally(id));
                }
            });
        }

        private static void BuildAfterTheSharedFunctions(string builder, Action<GroupManager> check)
        {
            object assignerBefore = s_theAssigner.GetValue(null);
            object viewerBefore = s_theViewer.GetValue(null);
            object settingsViewerBefore = s_theSettingsViewer.GetValue(null);
            var busSelects = typeof(CueOptionsViewModel).Assembly.GetType("PRIRORA.FrontPanel.AssignerConfig.GroupSharedFunctions", true)
                .GetProperties(BindingFlags.Public | BindingFlags.Static).Where(p => p.Name.EndsWith("BusSelectFunction") || p.Name.EndsWith("PagingFunction") || p.Name == "LockDisabledFunction").ToList();
            var busSelectsBefore = busSelects.Select(p => p.GetValue(null)).ToList();
            // The selection functions register by id for the process (another test may have built the same ones).
            var selections = (System.Collections.Generic.Dictionary<ulong, GroupSelectionFunction>)typeof(GroupSelectionFunction)
                .GetField("allFunctions", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            var selectionsBefore = selections.ToList();
            selections.Clear();
            bool adaptorsBuilt = false;
            try
            {
                lock (typeof(Assigner))
                {
                    s_theAssigner.SetValue(null, null);
                    new TestAssigner();
                }
                s_theViewer.SetValue(null, null);
                new PathNumMapViewer();
                // The shared functions' screen page menus read the console's physical model.
                s_theSettingsViewer.SetValue(null, null);
                new PRIRORA.RalneRen.Platform.SettingsViewer.PhysicalModelSettingViewer();
                // The program registers the showfile storage items with its project client at start.
                if (PRIRORA.GenericFunctionLib.GenericStorageProjectItemDictionary.TheItemDictionary == null)
                {
                    var client = new PRIRORA.ProjectLib.Client(ComponentType.FrontPanel, "Test", 1, 1);
                    client.SetAllowedLoadOrderedProjectItemNames(new System.Collections.Generic.List<string> { PRIRORA.GenericFunctionLib.GenericStorageProjectItemType.Misc.ToString() });
                    new PRIRORA.GenericFunctionLib.GenericStorageProjectItemDictionary(client);
                }
                // The shared functions' query manager reads the console's tiles: a console of one, as the program loads it.
                var tiles = new[] { new TileConfig(TileType.LiveChannel, "0171", 0, 2, AssignerRegularity.PerBay, 0, "Fader Tile 1") };
                ConsoleHardwareConfigStore.GenerateHardwareConfigurationFile(PhysicalModel.L100, tiles, new[] { new ScreenConfig(ScreenType.Main, 0, 2) }, 0x0171);
                ConsoleHardwareConfigStore.LoadHardwareConfigFile();
                var part = typeof(CueOptionsViewModel).Assembly;
                // The bays and strips page the buses through the shared functions' bus selections and pagers, which the
                // creator builds first: the selections made as the shared functions make them, over the buses' own
                // regularities (this build's ranges give the DSP buses none), then the shared functions' pagers on them.
                var shared = part.GetType("PRIRORA.FrontPanel.AssignerConfig.GroupSharedFunctions", true);
                foreach (var bus in new[] { Tuple.Create("Aux", AssignerRegularity.PerAux), Tuple.Create("Stem", AssignerRegularity.PerStem), Tuple.Create("Master", AssignerRegularity.PerMaster), Tuple.Create("Vca", AssignerRegularity.PerVca), Tuple.Create("MuteGroup", AssignerRegularity.PerMuteGroup) })
                    shared.GetProperty(bus.Item1 + "BusSelectFunction").SetValue(null, new PRIRORA.GraphicsAssignerLib.BusSelectFunction(
                        "Selected" + bus.Item1, AssignerRegularity.PerMatrixChan, 0, 0, new[] { bus.Item1 }, new[] { bus.Item2 }, "BusSelect"));
                shared.GetMethod("BuildBusPagingFunctions", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
                // The strips' lock, as the shared functions make it.
                shared.GetProperty("LockDisabledFunction").SetValue(null, new ToggleSwitchFunction("ToggleSwitch.LockDisabled", AssignerRegularity.PerMatrixChan, 0, 0, new[] { "Unlock" }));
                // The strips' label adaptors, which the creator builds first (static: those built here go again at the end).
                adaptorsBuilt = ScreenStripFunctionPanelLabelAdaptors.AdaptorsCount == 0;
                if (adaptorsBuilt)
                    new ScreenStripFunctionPanelLabelAdaptors().BuildGroups();
                ((GroupBuilder)Activator.CreateInstance(part.GetType("PRIRORA.FrontPanel.AssignerConfig." + builder, true), true)).BuildGroups();

                check(Singleton<GroupManager>.Instance);
            }
            finally
            {
                if (adaptorsBuilt)
                    ((System.Collections.IDictionary)typeof(ScreenStripFunctionPanelLabelAdaptors).GetField("functionPanelLabelAdaptors", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
                s_theViewer.SetValue(null, viewerBefore);
                s_theSettingsViewer.SetValue(null, settingsViewerBefore);
                for (int i = 0; i < busSelects.Count; i++)
                    busSelects[i].SetValue(null, busSelectsBefore[i]);
                selections.Clear();
                foreach (var selection in selectionsBefore)
                    selections.Add(selection.Key, selection.Value);
                lock (typeof(Assigner))
                    s_theAssigner.SetValue(null, assignerBefore);
            }
        }
    }
}
