using System.Linq;
using PRIRORA.AssignerGroups;
using PRIRORA.NetworkTypes;
using PRIRORA.SmallScreen.Shared.AssignerConfig.GroupBuilders;
using Xunit;

namespace PRIRORA.Tests.SmallScreenShared
{
    /// <summary>
    /// The effects racks' control groups as the small screen's effects screen builds them, through the
    /// shared builder's rack type dispatch. Each test uses its own regular, so the groups it registers
    /// with the group manager are its own.
    /// </summary>
    public class SharedSmallScreenEffectsGroupsTests
    {
        [Fact]
        public void DeEsserRackBuildsItsControlsUnderTheSpecifier()
        {
            var group = SharedSmallScreenEffectsGroups.BuildControlGroup(EffectsRackType.DeEsser,
                new ControlGroupSpecifier(AssignerRegularity.PerRackObject, 9201, 0));

            Assert.Equal("FxDeEsser", group.Id.Name);
            Assert.Equal(9201, group.Id.Regular);
            var controls = group.GetControlIds().Select(c => c.Name).ToList();
            Assert.Equal(13, controls.Count);
            Assert.Equal("FxDeEsser.Broad", controls[0]);
        }

        [Fact]
        public void RackTypeWithoutBuilderGivesNoGroup()
        {
            Assert.Null(SharedSmallScreenEffectsGroups.BuildControlGroup(EffectsRackType.NoType,
                new ControlGroupSpecifier(AssignerRegularity.PerRackObject, 9202, 0)));
        }
    }
}
