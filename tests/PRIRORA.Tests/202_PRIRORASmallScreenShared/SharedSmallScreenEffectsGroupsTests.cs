using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using PRIRORA.AssignerGroups;
using PRIRORA.NetworkTypes;
using PRIRORA.SmallScreen.Shared.AssignerConfig.GroupBuilders;
using Xunit;

namespace PRIRORA.Tests.SmallScreenShared
{
    /// <summary>
    /// The effects racks' control groups as the small screen's effects screen builds them, through the
    /// shared builder's rack type dispatch. The groups registered with the process-wide group manager are
    /// taken out again.
    /// </summary>
    public class SharedSmallScreenEffectsGroupsTests
    {
        [Fact]
        public void DeEsserRackBuildsItsControlsUnderTheSpecifier()
        {
            var store = (Dictionary<ulong, ControlGroup>)typeof(GroupManager).GetField("controlGroupsByHash", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(GroupManager.Instance);
            HashSet<ulong> before;
            lock (store) before = new HashSet<ulong>(store.Keys);
            try
            {
                var group = SharedSmallScreenEffectsGroups.BuildControlGroup(EffectsRackType.DeEsser,
                    new ControlGroupSpecifier(AssignerRegularity.PerRackObject, 9201, 0));

                Assert.Equal("FxDeEsser", group.Id.Name);
                Assert.Equal(9201, group.Id.Regular);
                var controls = group.GetControlIds().Select(c => c.Name).ToList();
                Assert.Equal(13, controls.Count);
                Assert.Equal("FxDeEsser.Broad", controls[0]);
            }
            finally
            {
                lock (store)
                    foreach (var key in store.Keys.Where(k => !before.Contains(k)).ToList())
                        store.Remove(key);
            }
        }

        [Fact]
        public void RackTypeWithoutBuilderGivesNoGroup()
        {
            Assert.Null(SharedSmallScreenEffectsGroups.BuildControlGroup(EffectsRackType.NoType,
                new ControlGroupSpecifier(AssignerRegularity.PerRackObject, 9202, 0)));
        }
    }
}
