using System.Linq;
using System.Reflection;
using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.FrontPanel.Data.Automation.CueDetails;
using PRIRORA.FrontPanel.Shared.AssignerConfig;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.FrontPanel.AssignerConfig
{
    /// <summary>
    /// The front panel's twelve strips: the start (ChannelStripsInitialAssignments) assigns each strip's global strip
    /// controls to its global strip functions at strips 1 to 12, where 027's StripViewModel builds the strip's controls
    /// and its bank assigner asks the strip's control groups. 027's StripViewModel itself needs WPF to be made (its
    /// routing's real value controls hold a WPF validation rule), so the strip groups are read as StripGroups builds them.
    /// </summary>
    public class ChannelStripsTests
    {
        private static readonly FieldInfo s_theAssigner = typeof(Assigner).GetField("_theAssigner", BindingFlags.NonPublic | BindingFlags.Static);

        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        static ChannelStripsTests()
        {
            ProcessUtil.SetSoftwarePlatform(SoftwarePlatform.Linux);
        }

        [Fact]
        public void TheStartsGlobalStripAssignmentGivesAStripsButtonsItsOwnSelectAndSpillSwitches()
        {
            object assignerBefore = s_theAssigner.GetValue(null);
            try
            {
                lock (typeof(Assigner))
                {
                    s_theAssigner.SetValue(null, null);
                    new TestAssigner();
                }
                // The global strip groups, as StripGroups builds them first (its other groups need the group creator's
                // earlier builders and the console's tiles).
                var type = typeof(CueOptionsViewModel).Assembly.GetType("PRIRORA.FrontPanel.AssignerConfig.GroupBuilders.StripGroups", true);
                object builder = System.Activator.CreateInstance(type, true);
                type.GetMethod("BuildGlobalStripControlGroups", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(builder, null);
                type.GetMethod("BuildGlobalStripFunctionGroups", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(builder, null);

                // The groups the start pairs for strip 5.
                ControlGroup controls = Singleton<GroupManager>.Instance.FindControlGroup(new ControlGroupId("GlobalStripControls", AssignerRegularity.PerStrip, 5, 0));
                FunctionGroup functions = Singleton<GroupManager>.Instance.FindFunctionGroup(new FunctionGroupId("GlobalStripFunctions", AssignerRegularity.PerStrip, 5, 0));
                Assert.NotNull(controls);
                Assert.NotNull(functions);
                var controlIds = controls.GetControlIds().ToList();
                var functionIds = functions.GetFunctionIds().ToList();
                // The strip's select switch, as the start hands it to the select switch manager, and its spill switch, as
                // the spill manager makes it for the bank's fifth strip.
                int select = controlIds.FindIndex(id => id.Name == "GlobalStripControls.SelectSwitch");
                int spill = controlIds.FindIndex(id => id.Name == "GlobalStripControls.SpillSwitch");
                Assert.Equal(new ControlId("GlobalStripControls.SelectSwitch", AssignerRegularity.PerStrip, 5, 0), controlIds[select]);
                Assert.Equal(new FunctionId("StripFunctions.SelectSwitch", AssignerRegularity.PerStrip, 5, 0), functionIds[select]);
                Assert.Equal(new FunctionId("StripFunctions.SpillSwitch", AssignerRegularity.PerStrip, 5, 0), functionIds[spill]);
            }
            finally
            {
                lock (typeof(Assigner))
                    s_theAssigner.SetValue(null, assignerBefore);
            }
        }

        [Fact]
        public void AStripsControlsStandInTheStripControlGroupTheStartsBankAssignerAsks()
        {
            // 027's StripViewModel needs WPF to be made, so the regularity of the scope its Load builds every strip
            // control in is read from Load's compiled code: the constant set as the AssignerScope's Regularity.
            var stripRegularity = (AssignerRegularity)CompiledCode.ConstantBefore("PRIRORA.ChannelView.ViewModels.Live.dll",
                "ChannelView.ViewModels.Live.ChannelStrips.StripViewModel", "Load", "set_Regularity");

            object assignerBefore = s_theAssigner.GetValue(null);
            bool adaptorsBuilt = false;
            try
            {
                lock (typeof(Assigner))
                {
                    s_theAssigner.SetValue(null, null);
                    new TestAssigner();
                }
                // The strips' label adaptors come first, as in the start's group creator (static: built once a process,
                // so those this test builds go again at its end).
                adaptorsBuilt = ScreenStripFunctionPanelLabelAdaptors.AdaptorsCount == 0;
                if (adaptorsBuilt)
                    new ScreenStripFunctionPanelLabelAdaptors().BuildGroups();
                var type = typeof(CueOptionsViewModel).Assembly.GetType("PRIRORA.FrontPanel.AssignerConfig.GroupBuilders.StripGroups", true);
                object builder = System.Activator.CreateInstance(type, true);
                type.GetMethod("BuildStripControlGroups", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(builder, null);

                // The bank assigner (ChannelStripsInitialAssignments) assigns "StripControls" at PerStrip 1 to 12; the fifth
                // strip's Load builds its AllowSetIn at its own scope's regularity, regular 5.
                ControlGroup strip = Singleton<GroupManager>.Instance.FindControlGroup(new ControlGroupId("StripControls", AssignerRegularity.PerStrip, 5, 0));
                Assert.Contains(new ControlId("AllowSetIn", stripRegularity, 5, 0), strip.GetControlIds());
            }
            finally
            {
                if (adaptorsBuilt)
                    ((System.Collections.IDictionary)typeof(ScreenStripFunctionPanelLabelAdaptors).GetField("functionPanelLabelAdaptors", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
                lock (typeof(Assigner))
                    s_theAssigner.SetValue(null, assignerBefore);
            }
        }
    }
}
