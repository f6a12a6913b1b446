using PRIRORA.AssignerGroups;
using PRIRORA.NetworkTypes;


namespace SmallScreen
{
    /// <summary>
    /// Builds the automation controls and functions for cue text, timecode, fire, theatre, concert
    /// and hybrid modes, progress and the scene list.
    /// </summary>
    internal class AutomationGroups : GroupBuilder
    {
        public AutomationGroups() { }
        protected override void BuildControlGroups() { BuildAutomationControlGroup(); }
        protected override void BuildFunctionGroups() { BuildAutomationFunctionGroup(); }
        private void BuildAutomationControlGroup()
        {
            // The group defaults to Default regularity; controls given OnDemand with 1 override it
            // individually.
            var controls = new ControlGroup("AutomationControls", AssignerRegularity.Default, 0, 0);

            controls.AddControl("SelectedCueText");
            controls.AddControl("TimecodeDisplay");
            controls.AddControl("TimecodeSource");
            // Fire, the three mode controls, cue list details and progress are OnDemand, unlike
            // the text, timecode and scene list controls above and below.
            controls.AddControl("FireSelectedCue", AssignerRegularity.OnDemand, 1);
            controls.AddControl("AutomationTheatreMode", AssignerRegularity.OnDemand, 1);
            controls.AddControl("AutomationConcertMode", AssignerRegularity.OnDemand, 1);
            controls.AddControl("AutomationHybridMode", AssignerRegularity.OnDemand, 1);
            controls.AddControl("CueListDetails", AssignerRegularity.OnDemand, 1);
            controls.AddControl("CueProgress", AssignerRegularity.OnDemand, 1);
            controls.AddControl("ToggleSceneList");
            controls.AddControl("ScrollSceneList");
        }
        private void BuildAutomationFunctionGroup()
        {
            // Every function here is UserRequired. The function names do not match the control
            // names one for one, so renaming either side must keep both lists in step.
            var functions = new FunctionGroup("AutomationFunctions", AssignerRegularity.UserRequired, 0, 0);

            GroupBuilderNetworkLocationHelpers.AddFunction(
                functions, "Selected Cue Text", AssignerRegularity.UserRequired, 0, 0, AssignerFunctionLocation.Image);
            GroupBuilderNetworkLocationHelpers.AddFunction(
                functions, "CurrentTimecode", AssignerRegularity.UserRequired, 0, 0, AssignerFunctionLocation.Image);
            GroupBuilderNetworkLocationHelpers.AddFunction(
                functions, "TimecodeSource", AssignerRegularity.UserRequired, 0, 0, AssignerFunctionLocation.Image);
            GroupBuilderNetworkLocationHelpers.AddFunction(
                functions, "Cue Navigator Fire", AssignerRegularity.UserRequired, 0, 0, AssignerFunctionLocation.Image);
            GroupBuilderNetworkLocationHelpers.AddFunction(
                functions, "Cue Navigator Operation Mode Theatre", AssignerRegularity.UserRequired, 0, 0, AssignerFunctionLocation.Image);
            GroupBuilderNetworkLocationHelpers.AddFunction(
                functions, "Cue Navigator Operation Mode Concert", AssignerRegularity.UserRequired, 0, 0, AssignerFunctionLocation.Image);
            GroupBuilderNetworkLocationHelpers.AddFunction(
                functions, "Cue Navigator Operation Mode Hybrid", AssignerRegularity.UserRequired, 0, 0, AssignerFunctionLocation.Image);
            GroupBuilderNetworkLocationHelpers.AddFunction(
                functions, "Cue Navigator Display", AssignerRegularity.UserRequired, 0, 0, AssignerFunctionLocation.Image);
            GroupBuilderNetworkLocationHelpers.AddFunction(
                functions, "Cue Navigator Progress", AssignerRegularity.UserRequired, 0, 0, AssignerFunctionLocation.Image);
            // Scene list toggle is the only function placed at the Scribble location; all others
            // use Image.
            GroupBuilderNetworkLocationHelpers.AddFunction(
                functions, "SceneListToggle", AssignerRegularity.UserRequired, 0, 0, AssignerFunctionLocation.Scribble);
            GroupBuilderNetworkLocationHelpers.AddFunction(
                functions, "Cue Navigator Scroll", AssignerRegularity.UserRequired, 0, 0, AssignerFunctionLocation.Image);
        }
    }
}
