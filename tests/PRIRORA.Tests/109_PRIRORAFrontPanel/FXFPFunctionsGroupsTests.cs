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
    /// The effects bay's function panel builder the group creator runs, made by name as the
    /// creator makes it, under a fresh assigner; its groups are read from the group manager.
    /// </summary>
    public class FXFPFunctionsGroupsTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private static readonly FieldInfo s_theAssigner = typeof(TheAssigner).GetField("_theAssigner", BindingFlags.NonPublic | BindingFlags.Static);

        static FXFPFunctionsGroupsTests()
        {
            ProcessUtil.SetSoftwarePlatform(SoftwarePlatform.Linux);
        }

        /// <summary>
        /// A rack slot's bay functions hold the effect section swap point, and a reverb hall's section shows its
        /// reverb page where the page selectors swap.
        /// </summary>
        [Fact]
        public void RackSlotBayFunctionsHoldTheEffectSectionAndReverbHallPages()
        {
            object assignerBefore = s_theAssigner.GetValue(null);
            try
            {
                lock (typeof(TheAssigner))
                {
                    s_theAssigner.SetValue(null, null);
                    new TestAssigner();
                }
                ((GroupBuilder)Activator.CreateInstance(typeof(CueOptionsViewModel).Assembly.GetType("PRIRORA.FrontPanel.AssignerConfig.FXFPFunctionsGroups", true), true)).BuildGroups();
            }
            finally
            {
                lock (typeof(TheAssigner))
                    s_theAssigner.SetValue(null, assignerBefore);
            }

            var groups = Singleton<GroupManager>.Instance;
            var bay = groups.FindFunctionGroup(new FunctionGroupId("BayFPFunctions.FX", AssignerRegularity.PerRackSlot, 1, 0));
            Assert.True(bay.GetSwapPoints().ContainsKey("FXSection"));
            var section = groups.FindFunctionGroup(new FunctionGroupId("FXBayFPSection.ReverbHall", AssignerRegularity.PerRackSlot, 1, 0));
            Assert.Equal("FXBayFPPage.ReverbHall.Verb", section.GetContainedFunctionGroupIds().Single().Name);
            Assert.Equal(0, section.GetSwapPoints()["VerbERPage"]);
        }
    }
}
