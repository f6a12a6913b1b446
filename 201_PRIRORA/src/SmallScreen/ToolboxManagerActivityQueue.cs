/*
 * Builds the automation assignments, which cover cue selection and firing, timecode, the operation
 * modes, cue progress and the scene list. One override calls the control-group builder and the
 * other calls the function-group builder. The control group gets eleven named controls, and the
 * function group gets eleven named functions. The two lists run in matching order, so the nth
 * control lines up with the nth function. For example, "TimecodeDisplay" is second in the controls
 * and "CurrentTimecode" is second in the functions. Keep both lists in step when adding or
 * reordering entries.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.NetworkTypes;

namespace SmallScreen
{
    class ToolboxManagerActivityQueue : GroupBuilder
    {
        public ToolboxManagerActivityQueue()
        {
        }

        protected override void BuildControlGroups()
        {
            BuildAutomationControlGroup();
        }

        protected override void BuildFunctionGroups()
        {
            BuildAutomationFunctionGroup();
        }
      
		private void BuildAutomationControlGroup()
        {
            // The group itself uses Group regularity. The six controls from "FireSelectedCue" to
            // "CueProgress" override this with Location regularity and a value of 1, and the other
            // five use the defaults of the shorter overload.
            ControlGroup automationControls = new ControlGroup("AutomationControls", AssignerRegularity.Group, 0, 0);
            automationControls.AddControl("SelectedCueText");
            automationControls.AddControl("TimecodeDisplay");
            automationControls.AddControl("TimecodeSource");
            // This is the first of the six location-based controls, and their function
            // counterparts are the four cue-navigator fire and mode entries, then display and
            // progress.
            automationControls.AddControl("FireSelectedCue", AssignerRegularity.Location, 1);
            automationControls.AddControl("AutomationTheatreMode", AssignerRegularity.Location, 1);
            automationControls.AddControl("AutomationConcertMode", AssignerRegularity.Location, 1);
            automationControls.AddControl("AutomationHybridMode", AssignerRegularity.Location, 1);
            automationControls.AddControl("CueListDetails", AssignerRegularity.Location, 1);
            automationControls.AddControl("CueProgress", AssignerRegularity.Location, 1);
            automationControls.AddControl("ToggleSceneList");
            automationControls.AddControl("ScrollSceneList");
         }

        private void BuildAutomationFunctionGroup()
        {
            // Every function here uses Display regularity with zero values. Unlike the controls,
            // the functions share the same regularity throughout.
            FunctionGroup automationFunctions = new FunctionGroup("AutomationFunctions", AssignerRegularity.Display, 0, 0);
            automationFunctions.AddFunction("Selected Cue Text", AssignerRegularity.Display, 0, 0, AssignerFunctionLocation.NoLocation);
            // The control and function names differ in wording, so pair them by position rather
            // than by name.
            automationFunctions.AddFunction("CurrentTimecode", AssignerRegularity.Display, 0, 0, AssignerFunctionLocation.NoLocation);
            automationFunctions.AddFunction("TimecodeSource", AssignerRegularity.Display, 0, 0, AssignerFunctionLocation.NoLocation);
            automationFunctions.AddFunction("Cue Navigator Fire", AssignerRegularity.Display, 0, 0, AssignerFunctionLocation.NoLocation);
            automationFunctions.AddFunction("Cue Navigator Operation Mode Theatre", AssignerRegularity.Display, 0, 0, AssignerFunctionLocation.NoLocation);
            automationFunctions.AddFunction("Cue Navigator Operation Mode Concert", AssignerRegularity.Display, 0, 0, AssignerFunctionLocation.NoLocation);
            automationFunctions.AddFunction("Cue Navigator Operation Mode Hybrid", AssignerRegularity.Display, 0, 0, AssignerFunctionLocation.NoLocation);
            automationFunctions.AddFunction("Cue Navigator Display", AssignerRegularity.Display, 0, 0, AssignerFunctionLocation.NoLocation);
            automationFunctions.AddFunction("Cue Navigator Progress", AssignerRegularity.Display, 0, 0, AssignerFunctionLocation.NoLocation);
            // This is the only function given the SceneList location; all the others use
            // NoLocation.
            automationFunctions.AddFunction("SceneListToggle", AssignerRegularity.Display, 0, 0, AssignerFunctionLocation.SceneList);
            automationFunctions.AddFunction("Cue Navigator Scroll", AssignerRegularity.Display, 0, 0, AssignerFunctionLocation.NoLocation);
         }
    }
}
