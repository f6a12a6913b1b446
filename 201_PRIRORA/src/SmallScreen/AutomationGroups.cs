/*
 * Defines the automation assigner groups: a per-console control group of eleven cue, timecode and
 * scene list controls and a per-console function group of eleven matching functions. The functions
 * are added in the same order as the controls. Ten of the functions are placed on the audio server
 * and one is placed here. BuildGroups, inherited from GroupBuilder, reaches both private builders
 * through the two overrides.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.NetworkTypes;


namespace SmallScreen
{
    internal class AutomationGroups : GroupBuilder
    {
        public AutomationGroups() { }
        protected override void BuildControlGroups() { BuildAutomationControlGroup(); }
        protected override void BuildFunctionGroups() { BuildAutomationFunctionGroup(); }
        private void BuildAutomationControlGroup()
        {
            var controls = new ControlGroup("AutomationControls", AssignerRegularity.PerConsole, 0, 0);

            // Control names differ from their function names, for example TimecodeDisplay against
            // CurrentTimecode or ToggleSceneList against SceneListToggle, so a search for one name
            // will not find its partner.
            controls.AddControl("SelectedCueText");
            controls.AddControl("TimecodeDisplay");
            controls.AddControl("TimecodeSource");
            // The six controls from FireSelectedCue through CueProgress pass an explicit
            // PerConsole regularity and a 1. The other five use the shorter overload.
            controls.AddControl("FireSelectedCue", AssignerRegularity.PerConsole, 1);
            controls.AddControl("AutomationTheatreMode", AssignerRegularity.PerConsole, 1);
            controls.AddControl("AutomationConcertMode", AssignerRegularity.PerConsole, 1);
            controls.AddControl("AutomationHybridMode", AssignerRegularity.PerConsole, 1);
            controls.AddControl("CueListDetails", AssignerRegularity.PerConsole, 1);
            controls.AddControl("CueProgress", AssignerRegularity.PerConsole, 1);
            controls.AddControl("ToggleSceneList");
            controls.AddControl("ScrollSceneList");
        }
        private void BuildAutomationFunctionGroup()
        {
            var functions = new FunctionGroup("AutomationFunctions", AssignerRegularity.PerConsole, 0, 0);

            // Every function repeats the group's PerConsole regularity and 0, 0 values. Only the
            // name and the network location vary from call to call.
            GroupBuilderNetworkLocationHelpers.AddFunction(
                functions, "Selected Cue Text", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer);
            GroupBuilderNetworkLocationHelpers.AddFunction(
                functions, "CurrentTimecode", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer);
            GroupBuilderNetworkLocationHelpers.AddFunction(
                functions, "TimecodeSource", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer);
            GroupBuilderNetworkLocationHelpers.AddFunction(
                functions, "Cue Navigator Fire", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer);
            GroupBuilderNetworkLocationHelpers.AddFunction(
                functions, "Cue Navigator Operation Mode Theatre", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer);
            GroupBuilderNetworkLocationHelpers.AddFunction(
                functions, "Cue Navigator Operation Mode Concert", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer);
            GroupBuilderNetworkLocationHelpers.AddFunction(
                functions, "Cue Navigator Operation Mode Hybrid", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer);
            GroupBuilderNetworkLocationHelpers.AddFunction(
                functions, "Cue Navigator Display", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer);
            GroupBuilderNetworkLocationHelpers.AddFunction(
                functions, "Cue Navigator Progress", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer);
            // Scene list toggle is the only function of this program (the start makes it); all others
            // are the audio server's cue functions.
            GroupBuilderNetworkLocationHelpers.AddFunction(
                functions, "SceneListToggle", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here);
            // Scroll comes after the toggle here, just as ScrollSceneList follows ToggleSceneList
            // among the controls, so the two lists stay in step position by position.
            GroupBuilderNetworkLocationHelpers.AddFunction(
                functions, "Cue Navigator Scroll", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer);
        }
    }
}
