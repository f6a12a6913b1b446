using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.LiveTabletBridge;
using PRIRORA.LiveTabletBridge.MVVM.PathProcessing;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using Xunit;
using TheAssigner = PRIRORA.AssignerLib.Assigner;

namespace PRIRORA.Tests.LiveTabletBridge
{
    /// <summary>
    /// The tablet's master page builds its bay paging controls where the strip builder's paged bus
    /// details group (which the tablet's group creator builds) lists them. The groups registered
    /// with the process-wide group manager are taken out again.
    /// </summary>
    [Collection("ConsoleHardwareConfig")]
    public class TabletMasterVmTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private static readonly Lazy<TheAssigner> s_assigner = new Lazy<TheAssigner>(() => { lock (typeof(TheAssigner)) return TheAssigner.TheAssigner ?? new TestAssigner(); });

        [Fact]
        public void The_master_pages_bay_paging_controls_are_those_its_paged_bus_details_group_lists()
        {
            var unused = s_assigner.Value;
            var store = (Dictionary<ulong, ControlGroup>)typeof(GroupManager).GetField("controlGroupsByHash", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(GroupManager.Instance);
            HashSet<ulong> before;
            lock (store) before = new HashSet<ulong>(store.Keys);
            // The master count is read from the regularity ranges in the platform's config folder.
            var platform = ProcessUtil.SoftwarePlatform;
            ProcessUtil.SetSoftwarePlatform(SoftwarePlatform.Linux);
            try
            {
                var type = typeof(LiveTabletBridgeGroupCreator).Assembly.GetType("PRIRORA.LiveTabletBridge.AssignerConfig.GroupBuilders.StripGroups");
                var builder = Activator.CreateInstance(type, BindingFlags.Public | BindingFlags.Instance, null, new object[] { "LiveTab119_", 12, null }, null);
                type.GetMethod("BuildControlGroups", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(builder, null);
                var page = new TabletMasterVm("LiveTab119_", null);
                page.Load();

                var group = GroupManager.Instance.FindControlGroup(new ControlGroupId("LiveTab119_BusDetailsPagedControl", AssignerRegularity.PerConsole, 1, 0));
                Assert.NotNull(group);
                var listed = group.GetControlIds();
                Assert.Contains(page.BayPagesInput.ControlId, listed);
                Assert.Contains(page.BayDryPaging.ControlId, listed);
                Assert.Contains(page.BusRegularityMaxPaths.ControlId, listed);
            }
            finally
            {
                ProcessUtil.SetSoftwarePlatform(platform);
                lock (store)
                    foreach (var key in store.Keys.Where(k => !before.Contains(k)).ToList())
                        store.Remove(key);
            }
        }
    }
}
