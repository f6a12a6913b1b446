/*
 * Builds the assigner layout for the automation screen: a tree of named control groups, a matching
 * tree of function groups, and the switch groups that link the view-selection functions. The
 * overridden builder hooks call private helpers that each create one top-level group and nest
 * subgroups and entries under it. Every group id comes from the two per-console specifiers, except
 * the twelve label groups, which are created per strip. Most function groups list their entries in
 * the same order and number as the matching control group, so an entry added on one side usually
 * needs a partner at the same position on the other.
 */
using System.Collections.Generic;

using PRIRORA.AssignerGroups;
using PRIRORA.NetworkTypes;
using PRIRORA.GraphicsAssignerLib.Functions;

namespace PRIRORA.FrontPanel.AssignerConfig.GroupBuilders
{
    /// <summary>
    /// Fills in the build hooks of the assigner group builder; it keeps no instance state, and each
    /// hook builds its groups from scratch out of string names and the static specifiers.
    /// </summary>
    class AutomationScreenGroups : PRIRORA.AssignerGroups.GroupBuilder
    {
        /// <summary>
        /// These two specifiers must stay above the public id fields: C# runs static field
        /// initializers in textual order, so an id field placed above them would call
        /// ToControlGroupId or ToFunctionGroupId on a null specifier during type initialization.
        /// The control specifier passes 1 where the function specifier passes 0, so the two kinds
        /// of ids are not built with the same arguments.
        /// </summary>
        private static readonly ControlGroupSpecifier s_controlGroupSpecifier = new ControlGroupSpecifier(AssignerRegularity.PerConsole, 1, 0);
        private static readonly FunctionGroupSpecifier s_functionGroupSpecifier = new FunctionGroupSpecifier(AssignerRegularity.PerConsole, 0, 0);

        /// <summary>
        /// These public ids are the entry points other code can use to reach the two control trees;
        /// they are static but not readonly, so code that reassigns them changes the id of every
        /// group built after that.
        /// </summary>
        public static ControlGroupId TopLevelControlGroupId       = s_controlGroupSpecifier.ToControlGroupId("AutomationScreenControls");
        public static ControlGroupId EncoderLabelControlGroupId   = s_controlGroupSpecifier.ToControlGroupId("AutomationLabelsControls");

        /// <summary>
        /// Only the function tree has a public id; the label controls built further down have no
        /// function group in this class.
        /// </summary>
        public static FunctionGroupId TopLevelFunctionGroupId     = s_functionGroupSpecifier.ToFunctionGroupId("AutomationScreenFunctions");

        public AutomationScreenGroups()
        {
        }

        /// <summary>
        /// The screen controls are built first and the encoder labels second; the two trees share
        /// nothing, so this order only decides which one is created first.
        /// </summary>
        protected override void BuildControlGroups()
        {
            BuildTopLevelControlGroups();

            BuildAutomationLabelControlGroups();
        }

        /// <summary>
        /// There is only one function tree, which matches the top-level control tree; the per-strip
        /// label controls get no function group here.
        /// </summary>
        protected override void BuildFunctionGroups()
        {
            BuildTopLevelFunctionGroups();
        }

        /// <summary>
        /// Adds the groups/controls at the level IONetworkApp.AssignerControlGroups/AutomationScreenControls
        /// </summary>
        private void BuildTopLevelControlGroups()
        {
            // The top-level group holds six child groups: root buttons, navigator, list buttons,
            // details buttons, and the details actions group, whose own children are the input and
            // output lists.
            var topLevelControlGroup = new ControlGroup(TopLevelControlGroupId);

            // Every child id here comes from the per-console specifier, so each group exists once
            // per console, and each control name starts with its group's name as a prefix.
            var rootButtonsControlGroup = new ControlGroup(s_controlGroupSpecifier.ToControlGroupId("AutomationRootButtons"));
            topLevelControlGroup.AddControlGroup(rootButtonsControlGroup);

            rootButtonsControlGroup.AddControl("AutomationRootButtons.SceneViewSelected");
            rootButtonsControlGroup.AddControl("AutomationRootButtons.StoreFilterSelected");
            rootButtonsControlGroup.AddControl("AutomationRootButtons.RecallFilterSelected");
            rootButtonsControlGroup.AddControl("AutomationRootButtons.FaderTimesSelected");
            rootButtonsControlGroup.AddControl("AutomationRootButtons.GlobalModeSelected");
            rootButtonsControlGroup.AddControl("AutomationRootButtons.SceneModeSelected");
            rootButtonsControlGroup.AddControl("AutomationRootButtons.ShowSceneDetails");
            rootButtonsControlGroup.AddControl("AutomationRootButtons.PreviewModeEnabled");

            // The navigator group holds nine controls of its own plus four nested groups:
            // controls, options, trigger timer and crossfade timer.
            var navigatorControlGroup = new ControlGroup(s_controlGroupSpecifier.ToControlGroupId("Navigator"));
            topLevelControlGroup.AddControlGroup(navigatorControlGroup);

            navigatorControlGroup.AddControl("Navigator.CueListDisplay");
            navigatorControlGroup.AddControl("Navigator.New");
            navigatorControlGroup.AddControl("Navigator.Store");
            navigatorControlGroup.AddControl("Navigator.Up");
            navigatorControlGroup.AddControl("Navigator.Down");
            navigatorControlGroup.AddControl("Navigator.Fire");
            navigatorControlGroup.AddControl("Navigator.ModeName");
            navigatorControlGroup.AddControl("Navigator.DisableTileNavigation");
            navigatorControlGroup.AddControl("Navigator.DisableGuiNavigation");

            // This id uses the dotted name "Navigator.Controls", while the matching function group
            // further down is called "NavigatorControls", so code that looks groups up by name
            // must use the string of the tree it is searching.
            var navigatorControlsControlGroup = new ControlGroup(s_controlGroupSpecifier.ToControlGroupId("Navigator.Controls"));
            navigatorControlGroup.AddControlGroup(navigatorControlsControlGroup);

            navigatorControlsControlGroup.AddControl("Navigator.Controls.New");
            navigatorControlsControlGroup.AddControl("Navigator.Controls.Store");
            navigatorControlsControlGroup.AddControl("Navigator.Controls.UndoFire");
            navigatorControlsControlGroup.AddControl("Navigator.Controls.AutoStore");
            navigatorControlsControlGroup.AddControl("Navigator.Controls.Preview");
            navigatorControlsControlGroup.AddControl("Navigator.Controls.Home");
            navigatorControlsControlGroup.AddControl("Navigator.Controls.AutoRenumberId");
            navigatorControlsControlGroup.AddControl("Navigator.Controls.Relative");
            navigatorControlsControlGroup.AddControl("Navigator.Controls.Absolute");
            // Three GroupEdit controls follow, a press button, a press-hold button and a status
            // LED; on the function side they match one "Group Edit From Press" entry followed by
            // "Group Edit" twice.
            navigatorControlsControlGroup.AddControl("Navigator.Controls.GroupEdit.PressButton");
            navigatorControlsControlGroup.AddControl("Navigator.Controls.GroupEdit.PressHoldButton");
            navigatorControlsControlGroup.AddControl("Navigator.Controls.GroupEdit.StatusLed");
            navigatorControlsControlGroup.AddControl("Navigator.Controls.ReorderCueList");
            navigatorControlsControlGroup.AddControl("Navigator.Controls.EnableAllInputs");
            navigatorControlsControlGroup.AddControl("Navigator.Controls.DisableAllInputs");
            navigatorControlsControlGroup.AddControl("Navigator.Controls.EnableAllOutputs");
            navigatorControlsControlGroup.AddControl("Navigator.Controls.DisableAllOutputs");

            // As with the controls group, the function side names this group "NavigatorOptions"
            // without the dot.
            var navigatorOptionsControlGroup = new ControlGroup(s_controlGroupSpecifier.ToControlGroupId("Navigator.Options"));
            navigatorControlGroup.AddControlGroup(navigatorOptionsControlGroup);

            navigatorOptionsControlGroup.AddControl("Navigator.Options.OperationModeConcert");
            navigatorOptionsControlGroup.AddControl("Navigator.Options.OperationModeTheatre");
            navigatorOptionsControlGroup.AddControl("Navigator.Options.OperationModeHybrid");
            navigatorOptionsControlGroup.AddControl("Navigator.Options.RecallModeSimple");
            // The accumulative recall control sits in the slot that the function list fills with
            // "Cue Navigator Recall Mode RolledUp"; the names differ but the positions match.
            navigatorOptionsControlGroup.AddControl("Navigator.Options.RecallModeAccumulative");
            navigatorOptionsControlGroup.AddControl("Navigator.Options.PathProtectFilterShowfileStore");

            // The trigger timer and crossfade timer groups are nested under the navigator, even
            // though their names and control prefixes do not start with "Navigator".
            var triggerTimerControlGroup = new ControlGroup(s_controlGroupSpecifier.ToControlGroupId("TriggerTimer"));
            navigatorControlGroup.AddControlGroup(triggerTimerControlGroup);

            triggerTimerControlGroup.AddControl("TriggerTimer.CurrentTimecode");

            var crossfadeTimerControlGroup = new ControlGroup(s_controlGroupSpecifier.ToControlGroupId("CrossfadeTimer"));
            navigatorControlGroup.AddControlGroup(crossfadeTimerControlGroup);

            crossfadeTimerControlGroup.AddControl("CrossfadeTimer.SelectedCueCrossfadeFilter");
            crossfadeTimerControlGroup.AddControl("CrossfadeTimer.DefaultCrossfadeFilter");

            // List buttons and details buttons carry the same set of selection controls, except
            // that the list group adds AutoRenumberId as its eighth entry, so it has nine controls
            // and the details group has eight.
            var autoListButtonsControlGroup = new ControlGroup(s_controlGroupSpecifier.ToControlGroupId("AutomationListButtons"));
            topLevelControlGroup.AddControlGroup(autoListButtonsControlGroup);
            
            autoListButtonsControlGroup.AddControl("AutomationListButtons.ControlsSelected");
            autoListButtonsControlGroup.AddControl("AutomationListButtons.TriggerTimeSelected");
            autoListButtonsControlGroup.AddControl("AutomationListButtons.InputActionsSelected");
            autoListButtonsControlGroup.AddControl("AutomationListButtons.OutputActionsSelected");
            autoListButtonsControlGroup.AddControl("AutomationListButtons.SceneNotesSelected");
            autoListButtonsControlGroup.AddControl("AutomationListButtons.TransitionSelected");
            autoListButtonsControlGroup.AddControl("AutomationListButtons.GroupSelected");
            autoListButtonsControlGroup.AddControl("AutomationListButtons.AutoRenumberId");
            autoListButtonsControlGroup.AddControl("AutomationListButtons.OptionsSelected");

            // The matching function group is called "DetailsButtons", not
            // "AutomationDetailsButtons".
            var autoDetailsButtonsControlGroup = new ControlGroup(s_controlGroupSpecifier.ToControlGroupId("AutomationDetailsButtons"));
            topLevelControlGroup.AddControlGroup(autoDetailsButtonsControlGroup);
            
            autoDetailsButtonsControlGroup.AddControl("AutomationDetailsButtons.ControlsSelected");
            autoDetailsButtonsControlGroup.AddControl("AutomationDetailsButtons.TriggerTimeSelected");
            autoDetailsButtonsControlGroup.AddControl("AutomationDetailsButtons.InputActionsSelected");
            autoDetailsButtonsControlGroup.AddControl("AutomationDetailsButtons.OutputActionsSelected");
            autoDetailsButtonsControlGroup.AddControl("AutomationDetailsButtons.SceneNotesSelected");
            autoDetailsButtonsControlGroup.AddControl("AutomationDetailsButtons.TransitionSelected");
            autoDetailsButtonsControlGroup.AddControl("AutomationDetailsButtons.GroupSelected");
            autoDetailsButtonsControlGroup.AddControl("AutomationDetailsButtons.OptionsSelected");

            // The actions group holds the event list display directly, then one nested group each
            // for the input and output action lists.
            var autoDetailsActionsControlGroup = new ControlGroup(s_controlGroupSpecifier.ToControlGroupId("AutomationDetailsActionsControls"));
            topLevelControlGroup.AddControlGroup(autoDetailsActionsControlGroup);

            autoDetailsActionsControlGroup.AddControl("AutomationDetailsActionsControls.EventListDisplay");

            var autoDetailsActionsControlGroupInput = new ControlGroup(s_controlGroupSpecifier.ToControlGroupId("AutomationDetailsActionsControls.Input"));
            autoDetailsActionsControlGroup.AddControlGroup(autoDetailsActionsControlGroupInput);

            autoDetailsActionsControlGroupInput.AddControl("AutomationDetailsActionsControls.Input.ActionsListDisplay");


            var autoDetailsActionsControlGroupOutput = new ControlGroup(s_controlGroupSpecifier.ToControlGroupId("AutomationDetailsActionsControls.Output"));
            autoDetailsActionsControlGroup.AddControlGroup(autoDetailsActionsControlGroupOutput);

            autoDetailsActionsControlGroupOutput.AddControl("AutomationDetailsActionsControls.Output.ActionsListDisplay");
        }

        /// <summary>
        /// Adds the groups/controls at the level IONetworkApp.AssignerControlGroups/AutomationLabels
        /// </summary>
        private void BuildAutomationLabelControlGroups()
        {
            // Label groups are not built from the static specifier; each is built with its own
            // per-strip id, so only the outer group uses the shared per-console id.
            var topLevelControlGroup = new ControlGroup(EncoderLabelControlGroupId);

            // With 12 encoders the loop runs for labelIndex 1 through 12, so the strip indices
            // start at 1, not 0, and the loop adds 12 groups of four controls each, 48 controls in
            // all.
            var numEncoders = 12;
            for (int labelIndex = 1; labelIndex <= numEncoders; labelIndex++)
            {
                // All twelve groups share the name "AutomationLabelGroup" and differ only by the
                // strip index, so the index is what tells them apart, and changing numEncoders
                // changes how many strips get a label group.
                var labelControlGroup = new ControlGroup(new ControlGroupId("AutomationLabelGroup", AssignerRegularity.PerStrip, labelIndex, 0));
                topLevelControlGroup.AddControlGroup(labelControlGroup);

                // Every label group gets the same four control names; the strip index in the group
                // id, not the control name, separates one encoder's controls from another's.
                labelControlGroup.AddControl("AutomationLabel.ExtendedLabelBorder");
                labelControlGroup.AddControl("AutomationLabel.ExtendedLabelName");
                labelControlGroup.AddControl("AutomationLabel.ExtendedLabelValue1");
                labelControlGroup.AddControl("AutomationLabel.ExtendedLabelValue2");
            }
        }

        /// <summary>
        /// Builds the function tree that matches the top-level control tree; entries are added
        /// either straight on the group or through GroupBuilderNetworkLocationHelpers, which also
        /// takes a function location.
        /// </summary>
        private void BuildTopLevelFunctionGroups()
        {
            var topLevelFunctionGroup = new FunctionGroup(TopLevelFunctionGroupId);

            // The variable names here say "ControlGroup" but each one holds a FunctionGroup; the
            // ids come from the per-console function specifier.
            var rootControlsControlGroup = new FunctionGroup(s_functionGroupSpecifier.ToFunctionGroupId("AutomationRootButtons"));
            topLevelFunctionGroup.AddFunctionGroup(rootControlsControlGroup);

            // The first six entries are the same functions that BuildMainSelectionFunctions places
            // in its two switch groups, and ShowSceneDetails follows in seventh place; all seven
            // are added without a location.
            rootControlsControlGroup.AddFunction("SelectAutomationSceneView", AssignerRegularity.PerConsole, 0, 0);
            rootControlsControlGroup.AddFunction("SelectAutomationStoreFilter", AssignerRegularity.PerConsole, 0, 0);
            rootControlsControlGroup.AddFunction("SelectAutomationRecallFilter", AssignerRegularity.PerConsole, 0, 0);
            rootControlsControlGroup.AddFunction("SelectAutomationFadeTimers", AssignerRegularity.PerConsole, 0, 0);
            rootControlsControlGroup.AddFunction("SelectAutomationGlobalMode", AssignerRegularity.PerConsole, 0, 0);
            rootControlsControlGroup.AddFunction("SelectAutomationSceneMode", AssignerRegularity.PerConsole, 0, 0);
            rootControlsControlGroup.AddFunction("ShowSceneDetails", AssignerRegularity.PerConsole, 0, 0);
            // Preview mode is the only root entry added through the location helper, with
            // AudioServer as its location; its eighth position matches the PreviewModeEnabled
            // control.
            GroupBuilderNetworkLocationHelpers.AddFunction(rootControlsControlGroup, "Automation Preview Mode", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer);

            var navigatorControlGroup = new FunctionGroup(s_functionGroupSpecifier.ToFunctionGroupId("Navigator"));
            topLevelFunctionGroup.AddFunctionGroup(navigatorControlGroup);

            // These seven navigator entries pass null for regularity and both indices, where other
            // entries pass PerConsole, 0, 0; the helper, not this class, decides what the null
            // arguments mean.
            GroupBuilderNetworkLocationHelpers.AddFunction(navigatorControlGroup, "Cue Navigator Display", null, null, null, AssignerFunctionLocation.AudioServer);
            GroupBuilderNetworkLocationHelpers.AddFunction(navigatorControlGroup, "Cue Navigator New", null, null, null, AssignerFunctionLocation.AudioServer);
            GroupBuilderNetworkLocationHelpers.AddFunction(navigatorControlGroup, "Cue Navigator Store", null, null, null, AssignerFunctionLocation.AudioServer);
            GroupBuilderNetworkLocationHelpers.AddFunction(navigatorControlGroup, "Cue Navigator Up", null, null, null, AssignerFunctionLocation.AudioServer);
            GroupBuilderNetworkLocationHelpers.AddFunction(navigatorControlGroup, "Cue Navigator Down", null, null, null, AssignerFunctionLocation.AudioServer);
            GroupBuilderNetworkLocationHelpers.AddFunction(navigatorControlGroup, "Cue Navigator Fire", null, null, null, AssignerFunctionLocation.AudioServer);
            GroupBuilderNetworkLocationHelpers.AddFunction(navigatorControlGroup, "Cue Navigator Mode Name", null, null, null, AssignerFunctionLocation.AudioServer);
            // The two navigation-disable entries are added without the helper, so unlike the seven
            // entries above them they get PerConsole, 0, 0 and no location.
            navigatorControlGroup.AddFunction("Cue Navigator Disable Tile Navigation", AssignerRegularity.PerConsole, 0, 0);
            navigatorControlGroup.AddFunction("Cue Navigator Disable Gui Navigation", AssignerRegularity.PerConsole, 0, 0);

            // Several names in this group also appear elsewhere: "Cue Navigator New" and "Cue
            // Navigator Store" are in the navigator group above as well, and "Cue Navigator Auto
            // ID" returns in the list buttons group.
            var navigatorControlsControlGroup = new FunctionGroup(s_functionGroupSpecifier.ToFunctionGroupId("NavigatorControls"));
            navigatorControlGroup.AddFunctionGroup(navigatorControlsControlGroup);

            GroupBuilderNetworkLocationHelpers.AddFunction(navigatorControlsControlGroup, "Cue Navigator New", null, null, null, AssignerFunctionLocation.AudioServer);
            GroupBuilderNetworkLocationHelpers.AddFunction(navigatorControlsControlGroup, "Cue Navigator Store", null, null, null, AssignerFunctionLocation.AudioServer);
            GroupBuilderNetworkLocationHelpers.AddFunction(navigatorControlsControlGroup, "Cue Navigator Undo Fire", null, null, null, AssignerFunctionLocation.AudioServer);
            GroupBuilderNetworkLocationHelpers.AddFunction(navigatorControlsControlGroup, "Cue Navigator Auto Store", null, null, null, AssignerFunctionLocation.AudioServer);
            GroupBuilderNetworkLocationHelpers.AddFunction(navigatorControlsControlGroup, "Cue Navigator Preview", null, null, null, AssignerFunctionLocation.AudioServer);
            GroupBuilderNetworkLocationHelpers.AddFunction(navigatorControlsControlGroup, "Cue Navigator Home", null, null, null, AssignerFunctionLocation.AudioServer);
            GroupBuilderNetworkLocationHelpers.AddFunction(navigatorControlsControlGroup, "Cue Navigator Auto ID", null, null, null, AssignerFunctionLocation.AudioServer);
            GroupBuilderNetworkLocationHelpers.AddFunction(navigatorControlsControlGroup, "Cue Navigator Rel", null, null, null, AssignerFunctionLocation.AudioServer);
            GroupBuilderNetworkLocationHelpers.AddFunction(navigatorControlsControlGroup, "Cue Navigator Abs", null, null, null, AssignerFunctionLocation.AudioServer);
            // The next three entries match the GroupEdit press button, press-hold button and
            // status LED controls in that order; "Cue Navigator Group Edit" is added twice on
            // purpose, to fill both the press-hold slot and the LED slot.
            GroupBuilderNetworkLocationHelpers.AddFunction(navigatorControlsControlGroup, "Cue Navigator Group Edit From Press", null, null, null, AssignerFunctionLocation.AudioServer);
            GroupBuilderNetworkLocationHelpers.AddFunction(navigatorControlsControlGroup, "Cue Navigator Group Edit", null, null, null, AssignerFunctionLocation.AudioServer);
            GroupBuilderNetworkLocationHelpers.AddFunction(navigatorControlsControlGroup, "Cue Navigator Group Edit", null, null, null, AssignerFunctionLocation.AudioServer);
            GroupBuilderNetworkLocationHelpers.AddFunction(navigatorControlsControlGroup, "Cue Navigator Reorder Cue List", null, null, null, AssignerFunctionLocation.AudioServer);
            GroupBuilderNetworkLocationHelpers.AddFunction(navigatorControlsControlGroup, "Cue Navigator EnableAllInputs", null, null, null, AssignerFunctionLocation.AudioServer);
            GroupBuilderNetworkLocationHelpers.AddFunction(navigatorControlsControlGroup, "Cue Navigator DisableAllInputs", null, null, null, AssignerFunctionLocation.AudioServer);
            GroupBuilderNetworkLocationHelpers.AddFunction(navigatorControlsControlGroup, "Cue Navigator EnableAllOutputs", null, null, null, AssignerFunctionLocation.AudioServer);
            GroupBuilderNetworkLocationHelpers.AddFunction(navigatorControlsControlGroup, "Cue Navigator DisableAllOutputs", null, null, null, AssignerFunctionLocation.AudioServer);

            var navigatorOptionsControlGroup = new FunctionGroup(s_functionGroupSpecifier.ToFunctionGroupId("NavigatorOptions"));
            navigatorControlGroup.AddFunctionGroup(navigatorOptionsControlGroup);

            // Six entries match the six option controls in order; the last one keeps PerConsole,
            // 0, 0 even though it goes through the helper.
            GroupBuilderNetworkLocationHelpers.AddFunction(navigatorOptionsControlGroup, "Cue Navigator Operation Mode Concert", null, null, null, AssignerFunctionLocation.AudioServer);
            GroupBuilderNetworkLocationHelpers.AddFunction(navigatorOptionsControlGroup, "Cue Navigator Operation Mode Theatre", null, null, null, AssignerFunctionLocation.AudioServer);
            GroupBuilderNetworkLocationHelpers.AddFunction(navigatorOptionsControlGroup, "Cue Navigator Operation Mode Hybrid", null, null, null, AssignerFunctionLocation.AudioServer);
            GroupBuilderNetworkLocationHelpers.AddFunction(navigatorOptionsControlGroup, "Cue Navigator Recall Mode Simple", null, null, null, AssignerFunctionLocation.AudioServer);
            // "RolledUp" here is at the position of the RecallModeAccumulative control.
            GroupBuilderNetworkLocationHelpers.AddFunction(navigatorOptionsControlGroup, "Cue Navigator Recall Mode RolledUp", null, null, null, AssignerFunctionLocation.AudioServer);
            GroupBuilderNetworkLocationHelpers.AddFunction(navigatorOptionsControlGroup, "PathSnapshotProtectShowfileStore", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer);

            var triggerTimerFunctionGroup = new FunctionGroup(s_functionGroupSpecifier.ToFunctionGroupId("TriggerTimer"));
            navigatorControlGroup.AddFunctionGroup(triggerTimerFunctionGroup);

            // The single timecode function, like the two crossfade filters below, goes to
            // AudioServer through the helper.
            GroupBuilderNetworkLocationHelpers.AddFunction(triggerTimerFunctionGroup, "CurrentTimecode", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer);

            var crossfadeTimerFunctionGroup = new FunctionGroup(s_functionGroupSpecifier.ToFunctionGroupId("CrossfadeTimer"));
            navigatorControlGroup.AddFunctionGroup(crossfadeTimerFunctionGroup);

            GroupBuilderNetworkLocationHelpers.AddFunction(crossfadeTimerFunctionGroup, "Selected Cue Crossfade Filter", null, null, null, AssignerFunctionLocation.AudioServer);
            GroupBuilderNetworkLocationHelpers.AddFunction(crossfadeTimerFunctionGroup, "Default Crossfade Filter", null, null, null, AssignerFunctionLocation.AudioServer);

            // The eighth list entry is the same "Cue Navigator Auto ID" function as in the
            // navigator controls group, added through the helper, and it matches the
            // AutoRenumberId list control; the other eight entries are the cue-detail selection
            // functions.
            var autoListButtonsFunctionGroup = new FunctionGroup(s_functionGroupSpecifier.ToFunctionGroupId("ListButtons"));
            topLevelFunctionGroup.AddFunctionGroup(autoListButtonsFunctionGroup);

            autoListButtonsFunctionGroup.AddFunction("SelectAutomationCueControls", AssignerRegularity.PerConsole, 0, 0);
            autoListButtonsFunctionGroup.AddFunction("SelectAutomationCueTriggerTime", AssignerRegularity.PerConsole, 0, 0);
            autoListButtonsFunctionGroup.AddFunction("SelectAutomationCueInputActions", AssignerRegularity.PerConsole, 0, 0);
            autoListButtonsFunctionGroup.AddFunction("SelectAutomationCueOutputActions", AssignerRegularity.PerConsole, 0, 0);
            autoListButtonsFunctionGroup.AddFunction("SelectAutomationCueSceneNotes", AssignerRegularity.PerConsole, 0, 0);
            autoListButtonsFunctionGroup.AddFunction("SelectAutomationCueAutoTransition", AssignerRegularity.PerConsole, 0, 0);
            autoListButtonsFunctionGroup.AddFunction("SelectAutomationCueGroup", AssignerRegularity.PerConsole, 0, 0);
            // This entry sits between SelectAutomationCueGroup and SelectAutomationCueOptions so
            // that it keeps the same position as AutomationListButtons.AutoRenumberId in the
            // control list.
            GroupBuilderNetworkLocationHelpers.AddFunction(autoListButtonsFunctionGroup, "Cue Navigator Auto ID", null, null, null, AssignerFunctionLocation.AudioServer);
            autoListButtonsFunctionGroup.AddFunction("SelectAutomationCueOptions", AssignerRegularity.PerConsole, 0, 0);

            // The details buttons group repeats the eight cue-detail selection functions of the
            // list group but without Auto ID, which keeps its count at eight to match its
            // controls.
            var autoDetailsButtonsFunctionGroup = new FunctionGroup(s_functionGroupSpecifier.ToFunctionGroupId("DetailsButtons"));
            topLevelFunctionGroup.AddFunctionGroup(autoDetailsButtonsFunctionGroup);

            autoDetailsButtonsFunctionGroup.AddFunction("SelectAutomationCueControls", AssignerRegularity.PerConsole, 0, 0);
            autoDetailsButtonsFunctionGroup.AddFunction("SelectAutomationCueTriggerTime", AssignerRegularity.PerConsole, 0, 0);
            autoDetailsButtonsFunctionGroup.AddFunction("SelectAutomationCueInputActions", AssignerRegularity.PerConsole, 0, 0);
            autoDetailsButtonsFunctionGroup.AddFunction("SelectAutomationCueOutputActions", AssignerRegularity.PerConsole, 0, 0);
            autoDetailsButtonsFunctionGroup.AddFunction("SelectAutomationCueSceneNotes", AssignerRegularity.PerConsole, 0, 0);
            autoDetailsButtonsFunctionGroup.AddFunction("SelectAutomationCueAutoTransition", AssignerRegularity.PerConsole, 0, 0);
            autoDetailsButtonsFunctionGroup.AddFunction("SelectAutomationCueGroup", AssignerRegularity.PerConsole, 0, 0);
            autoDetailsButtonsFunctionGroup.AddFunction("SelectAutomationCueOptions", AssignerRegularity.PerConsole, 0, 0);

            // The actions function group reuses the exact dotted names of the control side, unlike
            // the navigator and button groups.
            var autoDetailsActionsFunctionGroup = new FunctionGroup(s_functionGroupSpecifier.ToFunctionGroupId("AutomationDetailsActionsControls"));
            topLevelFunctionGroup.AddFunctionGroup(autoDetailsActionsFunctionGroup);

            // The event list and the two action lists below it each hold one function, placed
            // through the helper on AudioServer.
            GroupBuilderNetworkLocationHelpers.AddFunction(autoDetailsActionsFunctionGroup, "EventManagerList", null, null, null, AssignerFunctionLocation.AudioServer);

            var autoDetailsActionsInputFunctionGroup = new FunctionGroup(s_functionGroupSpecifier.ToFunctionGroupId("AutomationDetailsActionsControls.Input"));
            autoDetailsActionsFunctionGroup.AddFunctionGroup(autoDetailsActionsInputFunctionGroup);

            GroupBuilderNetworkLocationHelpers.AddFunction(autoDetailsActionsInputFunctionGroup, "EventManagerCueInputActions", null, null, null, AssignerFunctionLocation.AudioServer);

            var autoDetailsActionsOutputFunctionGroup = new FunctionGroup(s_functionGroupSpecifier.ToFunctionGroupId("AutomationDetailsActionsControls.Output"));
            autoDetailsActionsFunctionGroup.AddFunctionGroup(autoDetailsActionsOutputFunctionGroup);

            GroupBuilderNetworkLocationHelpers.AddFunction(autoDetailsActionsOutputFunctionGroup, "EventManagerCueOutputActions", null, null, null, AssignerFunctionLocation.AudioServer);
        }

        /// <summary>
        /// Main selection groups are built before the cue-detail group; each switch group is
        /// self-contained, so their order only decides which is created first.
        /// </summary>
        protected override void BuildSelectionFunctions()
        {
            BuildMainSelectionFunctions();
            BuildCueDetailsSelectionFunctions();
        }

        /// <summary>
        /// Each inner block builds one switch group, and the braces let both blocks reuse the
        /// variable name selectionGroup.
        /// </summary>
        private void BuildMainSelectionFunctions()
        {
            {
                // The first group links the four root view functions: scene view, store filter,
                // recall filter and fade timers; this group passes true as its second argument and
                // the mode group below passes false.
                var selectionGroup = new NamedSwitchSelectionGroup(NamedSwitchSelectionGroup.FunctionStorageType.None, true);

                // Exactly one entry in each switch group has initValue: true; here scene view
                // starts set, and each name array runs from shortest to longest, such as "Scn",
                // "Scene", "Scene View".
                selectionGroup.AddSelectionFunction("SelectAutomationSceneView",        AssignerRegularity.PerConsole, 0, 0, new string[] { "Scn", "Scene", "Scene View" },            initValue: true);
                selectionGroup.AddSelectionFunction("SelectAutomationStoreFilter",      AssignerRegularity.PerConsole, 0, 0, new string[] { "Str", "Store", "Store Filter" });
                selectionGroup.AddSelectionFunction("SelectAutomationRecallFilter",     AssignerRegularity.PerConsole, 0, 0, new string[] { "Rcl", "Recall", "Recall Filter" });
                selectionGroup.AddSelectionFunction("SelectAutomationFadeTimers",       AssignerRegularity.PerConsole, 0, 0, new string[] { "Fade", "Fade Timers" });
            }

            {
                // Global and scene mode make up a separate switch group, so choosing a mode leaves
                // the view choice above unchanged.
                var selectionGroup = new NamedSwitchSelectionGroup(NamedSwitchSelectionGroup.FunctionStorageType.None, false);

                selectionGroup.AddSelectionFunction("SelectAutomationGlobalMode",       AssignerRegularity.PerConsole, 0, 0, new string[] { "Glbl", "Global", "Global Mode" },          initValue: true);
                // This entry reuses the "Scn" and "Scene" names from the scene view entry; the
                // third name, "Scene Mode" against "Scene View", is the only one that tells the
                // two apart.
                selectionGroup.AddSelectionFunction("SelectAutomationSceneMode",        AssignerRegularity.PerConsole, 0, 0, new string[] { "Scn", "Scene", "Scene Mode" });
            }
        }

        /// <summary>
        /// One switch group covers all eight cue-detail functions, so the list buttons and the
        /// details buttons, which both refer to these functions, share one choice.
        /// </summary>
        private void BuildCueDetailsSelectionFunctions()
        {
            {
                // Like the mode group, this group passes false as its second argument.
                var selectionGroup = new NamedSwitchSelectionGroup(NamedSwitchSelectionGroup.FunctionStorageType.None, false);

                // Controls is the entry that starts set; the other seven start cleared, and their
                // names run from a short code to a full title, such as "Trg", "Trigger", "Trigger
                // Time".
                selectionGroup.AddSelectionFunction("SelectAutomationCueControls",              AssignerRegularity.PerConsole, 0, 0, new string[] { "Ctls", "Controls" },              initValue: true);
                selectionGroup.AddSelectionFunction("SelectAutomationCueTriggerTime",           AssignerRegularity.PerConsole, 0, 0, new string[] { "Trg", "Trigger", "Trigger Time" } );
                selectionGroup.AddSelectionFunction("SelectAutomationCueInputActions",          AssignerRegularity.PerConsole, 0, 0, new string[] { "In", "Inputs", "Input Actions" } );
                selectionGroup.AddSelectionFunction("SelectAutomationCueOutputActions",         AssignerRegularity.PerConsole, 0, 0, new string[] { "Out", "Outputs", "Output Actions" } );
                selectionGroup.AddSelectionFunction("SelectAutomationCueSceneNotes",            AssignerRegularity.PerConsole, 0, 0, new string[] { "Note", "Notes", "Scene Notes" } );
                selectionGroup.AddSelectionFunction("SelectAutomationCueAutoTransition",        AssignerRegularity.PerConsole, 0, 0, new string[] { "Trns", "Transition", "Auto Transition" } );
                selectionGroup.AddSelectionFunction("SelectAutomationCueGroup",                 AssignerRegularity.PerConsole, 0, 0, new string[] { "Grp", "Group" } );
                selectionGroup.AddSelectionFunction("SelectAutomationCueOptions",               AssignerRegularity.PerConsole, 0, 0, new string[] { "Opts", "Options" } );
            }
        }
    }
}
