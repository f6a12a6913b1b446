/*
 * Builds the assigner groups for the event manager. BuildControlGroups creates two trees: a root
 * holding a "Manager" subgroup of thirteen controls, and a label root holding twelve per-strip
 * subgroups of four label controls each. BuildFunctionGroups creates one root whose "Manager"
 * subgroup lists thirteen functions, all located on the audio server. The public static ids let
 * other code refer to the three roots. In each builder a subgroup is attached to its parent before
 * its members are added.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.NetworkTypes;

namespace PRIRORA.FrontPanel.AssignerConfig.GroupBuilders
{
    internal class EventManagementGroups : GroupBuilder
    {
        /// <summary>
        /// Both specifiers use per-console regularity but take different numeric arguments, so ids
        /// made from one carry different values from ids made from the other.
        /// </summary>
        private static readonly ControlGroupSpecifier s_controlGroupSpecifier = new ControlGroupSpecifier(AssignerRegularity.PerConsole, 1, 0);
        private static readonly FunctionGroupSpecifier s_functionGroupSpecifier = new FunctionGroupSpecifier(AssignerRegularity.PerConsole, 0, 0);

        /// <summary>
        /// Static field initializers run in textual order, so these ids depend on the specifiers
        /// declared above; moving them higher would call ToControlGroupId on a null specifier and
        /// throw during type initialization.
        /// </summary>
        public static ControlGroupId TopLevelControlGroupId = s_controlGroupSpecifier.ToControlGroupId("EventManagerControls");
        public static ControlGroupId EncoderLabelControlGroupId = s_controlGroupSpecifier.ToControlGroupId("EventManagerLabelsControls");

        public static FunctionGroupId TopLevelFunctionGroupId = s_functionGroupSpecifier.ToFunctionGroupId("EventManagerFunctions");

        protected override void BuildControlGroups()
        {
            // The top-level tree and the label tree are built independently, and neither builder
            // uses anything the other creates.
            BuildTopLevelControlGroups();
            BuildEventManagerLabelControlGroups();
        }

        protected override void BuildFunctionGroups()
        {
            BuildTopLevelFunctionGroups();
        }

        private void BuildEventManagerLabelControlGroups()
        {
            var topLevelGroup = new ControlGroup(EncoderLabelControlGroupId);
            // The loop runs from 1 to 12 inclusive and produces twelve subgroups whose indices are
            // 1 through 12, not 0 through 11.
            for(int groupIndex = 1; groupIndex <= 12; groupIndex++)
            {
                // This id is constructed directly instead of through the specifier, so it gets
                // per-strip regularity and carries the loop index; the four control names below
                // repeat unchanged in all twelve subgroups.
                var individualEncoderGroup = new ControlGroup(new ControlGroupId("EventManagerLabelGroup", AssignerRegularity.PerStrip, groupIndex, 0));
                topLevelGroup.AddControlGroup(individualEncoderGroup);
                individualEncoderGroup.AddControl("EventManagerLabel.ExtendedLabelBorder");
                individualEncoderGroup.AddControl("EventManagerLabel.ExtendedLabelName");
                individualEncoderGroup.AddControl("EventManagerLabel.ExtendedLabelValue1");
                individualEncoderGroup.AddControl("EventManagerLabel.ExtendedLabelValue2");
            }
        }

        private void BuildTopLevelControlGroups()
        {
            var rootGroup = new ControlGroup(TopLevelControlGroupId);
            // Deriving the "Manager" id from the shared specifier gives it the same per-console
            // regularity and arguments as its root.
            var mainMenuControlGroup = new ControlGroup(s_controlGroupSpecifier.ToControlGroupId("Manager"));
            rootGroup.AddControlGroup(mainMenuControlGroup);
            mainMenuControlGroup.AddControl("Manager.EventListDisplay");
            mainMenuControlGroup.AddControl("Manager.EventStateListDisplay");
            mainMenuControlGroup.AddControl("Manager.SelectedEventDisplay");
            mainMenuControlGroup.AddControl("Manager.SelectedEventSourceDisplay");
            mainMenuControlGroup.AddControl("Manager.SelectedEventDestinationDisplay");
            mainMenuControlGroup.AddControl("Manager.AutomationCueListDisplay");
            mainMenuControlGroup.AddControl("Manager.New");
            mainMenuControlGroup.AddControl("Manager.Duplicate");
            mainMenuControlGroup.AddControl("Manager.Delete");
            mainMenuControlGroup.AddControl("Manager.AddSource");
            mainMenuControlGroup.AddControl("Manager.AddDestination");
            mainMenuControlGroup.AddControl("Manager.RemoveSource");
            mainMenuControlGroup.AddControl("Manager.RemoveDestination");
        }

        private void BuildTopLevelFunctionGroups()
        {
            var rootGroup = new FunctionGroup(TopLevelFunctionGroupId);
            // The function "Manager" id comes from the function specifier, so it carries that
            // specifier's arguments rather than those of the control-side "Manager" group.
            var mainMenuControlGroup = new FunctionGroup(s_functionGroupSpecifier.ToFunctionGroupId("Manager"));
            rootGroup.AddFunctionGroup(mainMenuControlGroup);
            // The thirteen functions follow the same order as the thirteen controls in the
            // control-side "Manager" group, from the list displays through to the remove actions.
            mainMenuControlGroup.AddFunction("EventManagerList", location: AssignerFunctionLocation.AudioServer);
            mainMenuControlGroup.AddFunction("EventManagerStateList", location: AssignerFunctionLocation.AudioServer);
            mainMenuControlGroup.AddFunction("EventManagerSelected", location: AssignerFunctionLocation.AudioServer);
            mainMenuControlGroup.AddFunction("EventManagerSelectedSource", location: AssignerFunctionLocation.AudioServer);
            mainMenuControlGroup.AddFunction("EventManagerSelectedDestination", location: AssignerFunctionLocation.AudioServer);
            // This name breaks the EventManager prefix pattern; it is passed exactly as written
            // and sits in the position of Manager.AutomationCueListDisplay.
            mainMenuControlGroup.AddFunction("Cue Navigator List", location: AssignerFunctionLocation.AudioServer);
            mainMenuControlGroup.AddFunction("EventManagerNew", location: AssignerFunctionLocation.AudioServer);
            mainMenuControlGroup.AddFunction("EventManagerDuplicate", location: AssignerFunctionLocation.AudioServer);
            mainMenuControlGroup.AddFunction("EventManagerDelete", location: AssignerFunctionLocation.AudioServer);
            mainMenuControlGroup.AddFunction("EventManagerAddSource", location: AssignerFunctionLocation.AudioServer);
            mainMenuControlGroup.AddFunction("EventManagerAddDestination", location: AssignerFunctionLocation.AudioServer);
            mainMenuControlGroup.AddFunction("EventManagerRemoveSource", location: AssignerFunctionLocation.AudioServer);
            mainMenuControlGroup.AddFunction("EventManagerRemoveDestination", location: AssignerFunctionLocation.AudioServer);
        }
    }
}
