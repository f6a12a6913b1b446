/*
 * Builds the talkback group entries of the assigner configuration as two mirrored trees, one of
 * controls and one of functions. Each of the two overrides creates a single per-console parent
 * with regular 0. It then loops over every talkback-group regular and passes that parent to a
 * private helper. The helper makes a per-talkback-group child and attaches it to the parent.
 */
using System.Linq;
using PRIRORA.AssignerGroups;
using PRIRORA.NetworkTypes;

namespace PRIRORA.FrontPanel.AssignerConfig.GroupBuilders
{
    /// <summary>
    /// Designates the <see cref="AssignerGroup"/>s of the talkback groups for the purpose of "listening" for feedback updates.
    /// </summary>
    internal class TalkbackGroupsSettingsGroups : GroupBuilder
    {
        public TalkbackGroupsSettingsGroups()
        {
        }

        protected override void BuildControlGroups()
        {
            ControlGroup group = new ControlGroup(new ControlGroupId("TalkbackGroupsControls", AssignerRegularity.PerConsole, 0, 0));

            // There is one child per regular, and the child's id carries that regular so the
            // entries of each talkback group stay distinct under the shared parent.
            foreach (int regular in AssignerRegularity.PerTalkbackGroup.AllRegulars())
            {
                AddTalkbackGroupControlGroup(group, regular);
            }
        }

        protected override void BuildFunctionGroups()
        {
            FunctionGroup group = new FunctionGroup(new FunctionGroupId("TalkbackGroupsFunctions", AssignerRegularity.PerConsole, 0, 0));

            foreach (int regular in AssignerRegularity.PerTalkbackGroup.AllRegulars())
            {
                AddTalkbackGroupFunctionGroup(group, regular);
            }
        }

        private void AddTalkbackGroupControlGroup(ControlGroup parent, int regular)
        {
            // The child is keyed by PerTalkbackGroup regularity with the loop's regular, while the
            // parent uses PerConsole with 0.
            ControlGroup child = new ControlGroup(new ControlGroupId("TalkbackGroupControls", AssignerRegularity.PerTalkbackGroup, regular, 0));
            parent.AddControlGroup(child);

            child.AddControl("TalkbackGroupingAssign", null, null, null);
            child.AddControl("TalkbackGroupName", null, null, null);
            child.AddControl("TalkbackGroupAssignedPaths", null, null, null);
            child.AddControl("TalkbackGroupIn", null, null, null);
        }

        private void AddTalkbackGroupFunctionGroup(FunctionGroup parent, int regular)
        {
            FunctionGroup child = new FunctionGroup(new FunctionGroupId("TalkbackGroupFunctions", AssignerRegularity.PerTalkbackGroup, regular, 0));
            parent.AddFunctionGroup(child, null);
            child.AddFunction("TalkbackGroupAssign", null, null, null);
            // Three of the four functions go through the helper with the AudioServer location,
            // while TalkbackGroupAssign above is added directly without one.
            GroupBuilderNetworkLocationHelpers.AddFunction(child, "PathLabel", null, null, null, AssignerFunctionLocation.AudioServer);
            GroupBuilderNetworkLocationHelpers.AddFunction(child, "TalkbackGroupAssignedPaths", null, null, null, AssignerFunctionLocation.AudioServer);
            GroupBuilderNetworkLocationHelpers.AddFunction(child, "TalkbackGroupIn", null, null, null, AssignerFunctionLocation.AudioServer);
        }
    }
}
