using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.LiveTabletBridge;
using PRIRORA.LiveTabletBridge.AssignerConfig;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.LiveTabletBridge
{
    /// <summary>
    /// The effects racks' control groups as the tablet's effects screen builds them, through the
    /// tablet builder's rack type dispatch, under a tablet's instance prefix. The groups registered
    /// with the process-wide group manager are taken out again.
    /// </summary>
    public class TabletEffectsGroupsTests
    {
        // The builders' regular counts are read from the platform's config folder.
        static TabletEffectsGroupsTests()
        {
            ProcessUtil.SetSoftwarePlatform(SoftwarePlatform.Linux);
        }

        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        [Fact]
        public void RacksBuildTheirControlsUnderTheTabletPrefix()
        {
            var store = (Dictionary<ulong, ControlGroup>)typeof(GroupManager).GetField("controlGroupsByHash", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(GroupManager.Instance);
            HashSet<ulong> before;
            lock (store) before = new HashSet<ulong>(store.Keys);
            try
            {
                var spec = new ControlGroupSpecifier(AssignerRegularity.PerConsole, 9791, 0);
                var deEsser = TabletEffectsGroups.BuildControlGroup(EffectsRackType.DeEsser, spec, "LiveTab97_");

                Assert.Equal("LiveTab97_FxDeEsser", deEsser.Id.Name);
                Assert.Equal(9791, deEsser.Id.Regular);
                var controls = deEsser.GetControlIds().Select(c => c.Name).ToList();
                Assert.Equal(14, controls.Count);
                Assert.Equal("LiveTab97_FxDeEsser.Broad", controls[0]);
                Assert.Equal("LiveTab97_FxDeEsser.TabletAttentuationMeter", controls[13]);

                // The multi-tap delays share one builder, which names the group by the rack's tap count.
                Assert.Equal("LiveTab97_FxMulti4TapDelay",
                    TabletEffectsGroups.BuildControlGroup(EffectsRackType.Multi4TapDelay, spec, "LiveTab97_").Id.Name);
                Assert.Null(TabletEffectsGroups.BuildControlGroup(EffectsRackType.NoType, spec, "LiveTab97_"));
            }
            finally
            {
                lock (store)
                    foreach (var key in store.Keys.Where(k => !before.Contains(k)).ToList())
                        store.Remove(key);
            }
        }

        [Fact]
        public void TheEffectsScreensFunctionsStandAtTheRackSlotThePageAssigns()
        {
            // In a domain of its own: the builder's page selection functions are process-wide, as in the bridge.
            var domain = AppDomain.CreateDomain("079 tablet effects groups", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                var scenario = (TabletFxGroupsScenario)domain.CreateInstanceAndUnwrap(typeof(TabletFxGroupsScenario).Assembly.FullName, typeof(TabletFxGroupsScenario).FullName);
                int slot = AssignerRegularity.PerRackSlot.Max();
                // The path processing page assigns "TabletFXFunctions" at the selected slot's PerRackSlot regular.
                Assert.Equal(new[] { "DSPDeallocated PerRackSlot " + slot, "FxDeEsserFunctions True", "PerMuteGroup False" }, scenario.BuildAndDescribe(slot));
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }
    }

    public sealed class TabletFxGroupsScenario : MarshalByRefObject
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        /// <summary>
        /// Builds the bridge's effects screen groups and describes the group at the slot: its first function, whether
        /// it holds the de-esser's group, and whether one stands at the mute groups.
        /// </summary>
        public string[] BuildAndDescribe(int slot)
        {
            ProcessUtil.SetSoftwarePlatform(SoftwarePlatform.Linux);
            if (Assigner.TheAssigner == null)
                new TestAssigner();
            var type = typeof(LiveTabletBridgeGroupCreator).Assembly.GetType("PRIRORA.LiveTabletBridge.AssignerConfig.GroupBuilders.TabletFxGroups");
            var builder = Activator.CreateInstance(type, BindingFlags.Public | BindingFlags.Instance, null, new object[] { "LiveTab9794_" }, null);
            type.GetMethod("BuildFunctionGroups", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(builder, null);

            var group = GroupManager.Instance.FindFunctionGroup(new FunctionGroupId("TabletFXFunctions", AssignerRegularity.PerRackSlot, slot, 0));
            var first = (NetworkFunctionId)group.GetFunctionIds().First();
            return new[]
            {
                first.Name + " " + first.Regularity + " " + first.Regular,
                "FxDeEsserFunctions " + group.GetContainedFunctionGroupIds().Contains(new FunctionGroupId("FxDeEsserFunctions", AssignerRegularity.PerRackSlot, slot, 0)),
                "PerMuteGroup " + (GroupManager.Instance.FindFunctionGroup(new FunctionGroupId("TabletFXFunctions", AssignerRegularity.PerMuteGroup, 1, 0)) != null),
            };
        }

        public override object InitializeLifetimeService() => null;
    }
}
