using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using PRIRORA.AssignerGroups;
using PRIRORA.LiveTabletBridge;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.LiveTabletBridge
{
    /// <summary>
    /// The strip builder's control groups for one tablet, as the group creator has it build them
    /// (its functions, shared by the whole process, are not built here). The groups registered with
    /// the process-wide group manager are taken out again.
    /// </summary>
    public class StripGroupsTests
    {
        // The builder's regular counts are read from the platform's config folder.
        static StripGroupsTests()
        {
            ProcessUtil.SetSoftwarePlatform(SoftwarePlatform.Linux);
        }

        [Fact]
        public void StripAuxAndBankControlGroupsMeetTheTabletsAssignments()
        {
            var store = (Dictionary<ulong, ControlGroup>)typeof(GroupManager).GetField("controlGroupsByHash", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(GroupManager.Instance);
            HashSet<ulong> before;
            lock (store) before = new HashSet<ulong>(store.Keys);
            try
            {
                var type = typeof(LiveTabletBridgeGroupCreator).Assembly.GetType("PRIRORA.LiveTabletBridge.AssignerConfig.GroupBuilders.StripGroups");
                var builder = Activator.CreateInstance(type, BindingFlags.Public | BindingFlags.Instance, null, new object[] { "LiveTab9793_", 12, null }, null);
                type.GetMethod("BuildControlGroups", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(builder, null);

                // A strip's controls, at the layer regular the strip group assigner assigns them at.
                var strip = GroupManager.Instance.FindControlGroup(new ControlGroupId("LiveTab9793_StripControls", AssignerRegularity.PerLayer, 12, 0));
                Assert.NotNull(strip);
                var controls = strip.GetControlIds();
                Assert.Equal(10, controls.Count);
                Assert.Equal("LiveTab9793_StripControls.PathName", controls[0].Name);
                Assert.Equal(AssignerRegularity.PerLayer, controls[0].Regularity);
                Assert.Equal(12, controls[0].Regular);
                Assert.Null(GroupManager.Instance.FindControlGroup(new ControlGroupId("LiveTab9793_StripControls", AssignerRegularity.PerLayer, 13, 0)));

                // Every bus of the four regularity selectors (master, stem, aux, dry aux) has its aux controls.
                foreach (var regularity in new[] { AssignerRegularity.PerMaster, AssignerRegularity.PerStem, AssignerRegularity.PerAux, AssignerRegularity.PerDryAux })
                {
                    Assert.NotNull(GroupManager.Instance.FindControlGroup(new ControlGroupId("LiveTab9793_AuxControls", regularity, regularity.Max(), 0)));
                }

                // Five banks of twelve faders, and the cue list details control of the automation group.
                Assert.NotNull(GroupManager.Instance.FindControlGroup(new ControlGroupId("LiveTab9793_BankControls5Fader11", AssignerRegularity.PerLayer, 1, 0)));
                Assert.Null(GroupManager.Instance.FindControlGroup(new ControlGroupId("LiveTab9793_BankControls6Fader0", AssignerRegularity.PerLayer, 1, 0)));
                var automation = GroupManager.Instance.FindControlGroup(new ControlGroupId("LiveTab9793_AutomationControls", AssignerRegularity.PerConsole, 0, 0));
                Assert.Equal("LiveTab9793_CueListDetails", automation.GetControlIds().Single().Name);
            }
            finally
            {
                lock (store)
                    foreach (var key in store.Keys.Where(k => !before.Contains(k)).ToList())
                        store.Remove(key);
            }
        }

        [Fact]
        public void ATabletStripsBuiltControlsStandInTheGroupItsStripAssignerReads()
        {
            // A strip (StripViewModel, one of StripsViewModel's twelve) holds 245's real-valued fader (WPF validation
            // rules), which is not made under Mono: its constructor is read for the regularity it gives the scope that
            // PathFader.Load builds its controls in (prefix + "StripControls.", at the strip's number, index 0).
            var stripRegularity = (AssignerRegularity)CompiledCode.ConstantBefore("PRIRORA.LiveTabletBridge.exe",
                "PRIRORA.LiveTabletBridge.StripViewModel", ".ctor", "m_regularity");

            var store = (Dictionary<ulong, ControlGroup>)typeof(GroupManager).GetField("controlGroupsByHash", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(GroupManager.Instance);
            HashSet<ulong> before;
            lock (store) before = new HashSet<ulong>(store.Keys);
            try
            {
                var type = typeof(LiveTabletBridgeGroupCreator).Assembly.GetType("PRIRORA.LiveTabletBridge.AssignerConfig.GroupBuilders.StripGroups");
                var builder = Activator.CreateInstance(type, BindingFlags.Public | BindingFlags.Instance, null, new object[] { "LiveTab9794_", 12, null }, null);
                type.GetMethod("BuildControlGroups", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(builder, null);

                // The groups the layer menu's strip assigner (prefix, PerLayer, 12 strips) assigns for strip 4.
                var strip = GroupManager.Instance.FindControlGroup(new ControlGroupId("LiveTab9794_StripControls", AssignerRegularity.PerLayer, 4, 0));
                var selection = GroupManager.Instance.FindControlGroup(new ControlGroupId("LiveTab9794_StripSelectionControls", AssignerRegularity.PerLayer, 4, 0));
                var listed = strip.GetControlIds().Concat(selection.GetControlIds()).Select(id => (id.Name, id.Regularity, id.Regular, id.Index)).ToList();
                foreach (var name in new[] { "PathName", "Mute", "Solo", "In", "Gain", "PathColour", "Meter", "ChannelType", "ChannelNo", "Format", "SelectedBarButton" })
                    Assert.Contains(("LiveTab9794_StripControls." + name, stripRegularity, 4, 0), listed);
            }
            finally
            {
                lock (store)
                    foreach (var key in store.Keys.Where(k => !before.Contains(k)).ToList())
                        store.Remove(key);
            }
        }
    }
}
