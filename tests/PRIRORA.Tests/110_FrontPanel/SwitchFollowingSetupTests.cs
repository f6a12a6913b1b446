using System.Collections.Generic;
using System.Reflection;
using PRIRORA.AssignerLib;
using PRIRORA.FrontPanel.Shared.SwitchFollowing;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.FrontPanelShared
{
    /// <summary>
    /// The switch following setup: a path's solo follows its select only once that pair's follow
    /// switch is pressed on (the master follow switch starts on).
    /// </summary>
    public class SwitchFollowingSetupTests
    {
        private static readonly FieldInfo s_theAssigner = typeof(Assigner).GetField("_theAssigner", BindingFlags.NonPublic | BindingFlags.Static);

        static SwitchFollowingSetupTests()
        {
            ProcessUtil.SetSoftwarePlatform(SoftwarePlatform.Linux);
        }

        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        [Fact]
        public void A_pair_follows_once_its_follow_switch_is_pressed_on()
        {
            object assignerBefore = s_theAssigner.GetValue(null);
            try
            {
                Assigner assigner;
                lock (typeof(Assigner))
                {
                    s_theAssigner.SetValue(null, null);
                    assigner = new TestAssigner();
                }
                // The program registers the showfile storage items with its project client at start.
                if (PRIRORA.GenericFunctionLib.GenericStorageProjectItemDictionary.TheItemDictionary == null)
                {
                    var client = new PRIRORA.ProjectLib.Client(ComponentType.FrontPanel, "Test", 1, 1);
                    client.SetAllowedLoadOrderedProjectItemNames(new List<string> { PRIRORA.GenericFunctionLib.GenericStorageProjectItemType.Misc.ToString() });
                    new PRIRORA.GenericFunctionLib.GenericStorageProjectItemDictionary(client);
                }
                var setup = new SwitchFollowingSetup();
                Assert.False(setup.FollowActive(FollowingSwitchType.Select, FollowingSwitchType.Solo, AssignerRegularity.PerChan));

                var followSwitch = new EventAssignerControl("SwitchFollowingSetupTests.Follow", AssignerRegularity.PerConsole, 0, 0);
                assigner.AssignById(followSwitch, new FunctionId("SoloFollowsSelectPerChan", AssignerRegularity.PerConsole, 0, 0));
                followSwitch.Send(SwitchValueEventArgs.Press);

                Assert.True(setup.FollowActive(FollowingSwitchType.Select, FollowingSwitchType.Solo, AssignerRegularity.PerChan));
                Assert.False(setup.FollowActive(FollowingSwitchType.Select, FollowingSwitchType.Query, AssignerRegularity.PerChan));
            }
            finally
            {
                lock (typeof(Assigner)) s_theAssigner.SetValue(null, assignerBefore);
            }
        }
    }
}
