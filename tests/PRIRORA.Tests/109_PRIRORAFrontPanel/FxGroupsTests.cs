using System;
using System.Collections.Generic;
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
    /// The effects builders the group creator runs: each is made by name, as the creator makes
    /// it, once a process, under a fresh assigner, and its groups are read from the group manager.
    /// </summary>
    public class FxGroupsTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private static readonly FieldInfo s_theAssigner = typeof(TheAssigner).GetField("_theAssigner", BindingFlags.NonPublic | BindingFlags.Static);

        private static readonly Assembly Part = typeof(CueOptionsViewModel).Assembly;

        private static readonly object BuildLock = new object();

        private static bool s_built;

        static FxGroupsTests()
        {
            ProcessUtil.SetSoftwarePlatform(SoftwarePlatform.Linux);
        }

        private static void BuildEffectsBuilders()
        {
            lock (BuildLock)
            {
                if (s_built)
                    return;
                s_built = true;
                object assignerBefore = s_theAssigner.GetValue(null);
                try
                {
                    lock (typeof(TheAssigner))
                    {
                        s_theAssigner.SetValue(null, null);
                        new TestAssigner();
                    }
                    foreach (var builder in new[] { "FxParamsFunctionGroups", "FxGroups", "FXGroupSharedFunctions" })
                        ((GroupBuilder)Activator.CreateInstance(Part.GetType("PRIRORA.FrontPanel.AssignerConfig." + builder, true), true)).BuildGroups();
                }
                finally
                {
                    lock (typeof(TheAssigner))
                        s_theAssigner.SetValue(null, assignerBefore);
                }
            }
        }

        /// <summary>
        /// The effects page's bay labels are found at the id the strips' initial assignments give them, one label
        /// group for each of the twelve racks.
        /// </summary>
        [Fact]
        public void EffectsBayLabelsHoldTwelveRackLabelGroupsAtTheInitialAssignmentsId()
        {
            BuildEffectsBuilders();

            var labels = Singleton<GroupManager>.Instance.FindControlGroup(new ControlGroupId("EffectsFXBayLabels", AssignerRegularity.PerChan, 1, 0));
            Assert.Equal(12, labels.NumControlGroups);
        }

        /// <summary>A slot's graphic EQ band knob drives that band's gain.</summary>
        [Fact]
        public void GraphicEqBandKnobDrivesThatBandsGain()
        {
            BuildEffectsBuilders();

            var band = Singleton<GroupManager>.Instance.FindFunctionGroup(new FunctionGroupId("FXParamsFunctions.GraphicEQ.3", AssignerRegularity.PerRackSlot, 1, 0));
            var knob = band.GetFunctionIds().Single();
            Assert.Equal("GraphicEQGain", knob.Name);
            Assert.Equal(3, knob.Index);
        }

        /// <summary>
        /// A reverb hall's function panel page selection starts on its reverb page, the entry marked default-selected,
        /// not on its early reflections page.
        /// </summary>
        [Fact]
        public void ReverbHallPageSelectionStartsOnTheVerbPage()
        {
            BuildEffectsBuilders();

            var initial = ((IEnumerable<GroupSelectionFunction>)typeof(GroupSelectionFunction)
                .GetField("initialSelections", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Select(f => f.Id.Name).ToList();
            Assert.Contains("ReverbHallSelectVerb", initial);
            Assert.DoesNotContain("ReverbHallSelectER", initial);
        }
    }
}
