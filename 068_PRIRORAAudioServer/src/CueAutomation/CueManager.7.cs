/*
 * Builds the cue navigator's front-panel assigner functions: switches that call cue navigation and
 * editing handlers, LED indicators, text and filter displays, and enum-to-switch mappings for the
 * recall and operation modes. CreateFrontPanelFunctions first calls CreateSetOfAllDisplayUpdates.
 * It then appends the functions to the shared m_assignerFunctions list and keeps most of them in
 * fields so other parts of the class can reach them later. Input from the crossfade and filter
 * displays comes back through InputCallback handlers subscribed here. The default crossfade
 * filter's own FilterChanged event is wired to DefaultCrossfadeFilterChanged.
 */
using IOActionManagement;

using Options;

using ProjectLib;
using ProjectLib.CrosspointType;
using ProjectLib.Interfaces;

using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.AudioServer.Assigner;
using PRIRORA.AudioServer.Common;

using PRIRORA.AudioServer.Snapshots;
using PRIRORA.IOActionManagement;
using PRIRORA.ProjectLib;
using PRIRORA.ProjectLib.Interfaces;

using PRIRORA.Utils.Prirora.Console.Processing;

using System;
using System.Collections.Generic;

using System.IO.IsolatedStorage;
using Utils.Prirora.Console.PRIRORAProtocol.Commands;
using Utils.Prirora.Console.PRIRORAProtocol;

using Utils.Prirora.Display;


namespace PRIRORA.AudioServer.CueAutomation
{
    public partial class CueManager : IProjectItem, IProjectCallback, IIOActionProvider, IDisposable, IGrantsDspConnectionPermission
    {
        /// <summary>
        /// The fields assigned here keep their earlier values until this method has run, so code
        /// that drives the navigator LEDs and displays through those fields depends on it having
        /// been called first.
        /// </summary>
        private void CreateFrontPanelFunctions()
        {
            CreateSetOfAllDisplayUpdates();
            // The assignment inside each Add stores the new function in its field and passes that
            // same object to the list, so the field and the list entry are one instance. New is
            // the only trigger given two extra null arguments and an explicit LedStatus.On.
            m_assignerFunctions.Add(m_cueNavigatorNew = new EventTriggerSwitchAssignerFunction(
                "Cue Navigator New", AssignerRegularity.Slow,
                0, 0, new[] { "New" }, CueNavigatorNew, null, null, LedStatus.On));
            m_assignerFunctions.Add(m_cueNavigatorStore = new EventTriggerSwitchAssignerFunction(
                "Cue Navigator Store", AssignerRegularity.Slow,
                0, 0, new[] { "Store" }, CueNavigatorStore));
            // This works only because the assignment inside the previous Add has already set
            // m_cueNavigatorStore; moved above that statement, the call would act on the field's
            // earlier value.
            m_cueNavigatorStore.SetBaseColour(LedColourType.White, true);
            m_assignerFunctions.Add(m_cueNavigatorFire = new EventTriggerSwitchAssignerFunction(
                "Cue Navigator Fire", AssignerRegularity.Slow,
                0, 0, new[] { "GO" }, CueNavigatorFire));
            // Undo Fire, Up, Down and the Select Next and Select Previous switches use the LED
            // variant, which takes a single legend string instead of an array, followed by two LED
            // states, Flash then On.
            m_assignerFunctions.Add(m_cueNavigatorUndoFire = new LedEventTriggerSwitchAssignerFunction(
                "Cue Navigator Undo Fire", AssignerRegularity.Slow,
                0, 0, "Undo Fire", CueNavigatorUndoFire, LedStatus.Flash, LedStatus.On));
            m_assignerFunctions.Add(m_cueNavigatorFireNext = new EventTriggerSwitchAssignerFunction(
                "Cue Navigator Fire Next", AssignerRegularity.Slow,
                0, 0, new[] { "Fire Next" }, CueNavigatorFireNext));
            m_assignerFunctions.Add(m_cueNavigatorFirePrev = new EventTriggerSwitchAssignerFunction(
                "Cue Navigator Fire Prev", AssignerRegularity.Slow,
                0, 0, new[] { "Fire Prev" }, CueNavigatorFirePrev));
            m_assignerFunctions.Add(m_cueNavigatorSelectAndFireNext = new EventTriggerSwitchAssignerFunction(
                "Cue Navigator Select And Fire Next", AssignerRegularity.Slow,
                0, 0, new[] { "Select and Fire Next" }, CueNavigatorSelectAndFireNext));
            m_assignerFunctions.Add(m_cueNavigatorSelectAndFirePrev = new EventTriggerSwitchAssignerFunction(
                "Cue Navigator Select And Fire Prev", AssignerRegularity.Slow,
                0, 0, new[] { "Select and Fire Prev" }, CueNavigatorSelectAndFirePrev));
            m_assignerFunctions.Add(m_cueNavigatorUp = new LedEventTriggerSwitchAssignerFunction(
                "Cue Navigator Up", AssignerRegularity.Slow,
                0, 0, "Up", CueNavigatorUp, LedStatus.Flash, LedStatus.On));
            m_assignerFunctions.Add(m_cueNavigatorDown = new LedEventTriggerSwitchAssignerFunction(
                "Cue Navigator Down", AssignerRegularity.Slow,
                0, 0, "Down", CueNavigatorDown, LedStatus.Flash, LedStatus.On));
            m_assignerFunctions.Add(m_cueNavigatorHome = new EventTriggerSwitchAssignerFunction(
                "Cue Navigator Home", AssignerRegularity.Slow,
                0, 0, new[] { "Home" }, CueNavigatorHome));
            // Select Next and Select Previous are added without keeping a field, so after creation
            // they are reachable only through m_assignerFunctions.
            m_assignerFunctions.Add(new LedEventTriggerSwitchAssignerFunction(
                "Cue Navigator Select Next", AssignerRegularity.Slow,
                0, 0, "Next", CueNavigatorSelectNextNonLocked, LedStatus.Flash, LedStatus.On));
            m_assignerFunctions.Add(new LedEventTriggerSwitchAssignerFunction(
                "Cue Navigator Select Previous", AssignerRegularity.Slow,
                0, 0, "Previous", CueNavigatorSelectPreviousNonLocked, LedStatus.Flash, LedStatus.On));
            // The preview switch is built only when Options.Options.CueAutomationSupportsPreview
            // is true; otherwise this method leaves m_cueNavigatorPreview unassigned, so code
            // using it has to cope with its earlier value. It is the one function here built as an
            // EventSwitchAssignerFunction with a Green colour. Its output and input validity are
            // both set to Valid straight after creation.
            if (Options.Options.CueAutomationSupportsPreview)
            {
                m_cueNavigatorPreview = new EventSwitchAssignerFunction(
                "Cue Navigator Preview", AssignerRegularity.Slow,
                0, 0, new[] { "Preview" }, HandleCueNavigatorPreviewSwitch, LedStatus.On, LedColourType.Green);

                m_cueNavigatorPreview.SetOutputValidity(OutputValidity.Valid, true);
                m_cueNavigatorPreview.SetInputValidity(InputValidity.Valid, true);
            }
            // A read-only LED with no handler, created in the On state; it only shows state and
            // takes no presses.
            m_assignerFunctions.Add(m_cueNavigatorGroup = new ReadonlyLedAssignerFunction(
                "Cue Navigator Group", AssignerRegularity.Slow,
                0, 0, LedStatus.On));
            m_assignerFunctions.Add(m_cueNavigatorAbs = new EventTriggerSwitchAssignerFunction(
                "Cue Navigator Abs", AssignerRegularity.Slow,
                0, 0, new[] { "Abs" }, CueNavigatorAbs));
            m_assignerFunctions.Add(m_cueNavigatorRel = new EventTriggerSwitchAssignerFunction(
                "Cue Navigator Rel", AssignerRegularity.Slow,
                0, 0, new[] { "Rel" }, CueNavigatorRel));
            m_assignerFunctions.Add(m_cueNavigatorGroupEdit = new EventTriggerSwitchAssignerFunction(
                "Cue Navigator Group Edit", AssignerRegularity.Slow,
                0, 0, new[] { "Group Edit" }, CueNavigatorGroupEdit));
            m_assignerFunctions.Add(
                m_cueNavigatorGroupEditFromPress = new EventTriggerSwitchAssignerFunction(
                    "Cue Navigator Group Edit From Press", AssignerRegularity.Slow,
                    0, 0, new[] { "Group Edit From Press" }, CueNavigatorGroupEditFromPress));
            // Group Mode carries a short and a long legend, GpMd and Group Mode, in the same way
            // the bulk input and output switches further down carry several legends each.
            m_assignerFunctions.Add(m_cueNavigationGroupMode = new EventTriggerSwitchAssignerFunction(
                "Cue Navigator Group Mode", AssignerRegularity.Slow,
                0, 0, new[] { "GpMd", "Group Mode" }, CueNavigatorGroupMode));
            m_assignerFunctions.Add(m_cueNavigatorAutoStore = new EventTriggerSwitchAssignerFunction(
                "Cue Navigator Auto Store", AssignerRegularity.Slow,
                0, 0, new[] { "Auto Store" }, CueNavigatorAutoStore));
            // As with Store above, the colour is set after the Add so the field already holds the
            // new function; Auto Store is given Yellow where Store is given White.
            m_cueNavigatorAutoStore.SetBaseColour(LedColourType.Yellow, true);

            m_assignerFunctions.Add(m_cueNavigatorAutoId = new EventTriggerSwitchAssignerFunction(
                "Cue Navigator Auto ID", AssignerRegularity.Slow,
                0, 0, new[] { "Auto ID" }, CueNavigatorAutoId));
            m_assignerFunctions.Add(m_cueNavigatorReorderList = new EventTriggerSwitchAssignerFunction(
                "Cue Navigator Reorder Cue List", AssignerRegularity.Slow,
                0, 0, new[] { "ReorderCueList" }, CueNavigatorReorderList));
            // The navigator display, and the scroll function near the end, receive this manager
            // itself, unlike the list, progress and filter displays, which are built without a
            // reference back to it.
            m_assignerFunctions.Add(m_navigatorDisplay =
                                        new CueNavigatorDisplayAssignerFunction("Cue Navigator Display",
                                            AssignerRegularity.Slow,
                                            0,
                                            0,
                                            this));
            m_assignerFunctions.Add(m_cueListDisplay =
                                        new CueListDisplayAssignerFunction("Cue Navigator List",
                                            AssignerRegularity.Slow,
                                            0,
                                            0));

            m_assignerFunctions.Add(m_progressDisplay = new CueNavigatorProgressAssignerFunction("Cue Navigator Progress", AssignerRegularity.Slow, 0, 0));
            m_assignerFunctions.Add(m_selectedCueCrossfadeDisplay =
                                        new CrossfadeFilterDisplayAssignerFunction(
                                            "Selected Cue Crossfade Filter",
                                            AssignerRegularity.Slow,
                                            0,
                                            0));
            // Each filter display routes operator input back through its InputCallback. The
            // selected-cue crossfade display goes to SetSelectedCueCrossfadeFilterCallback and the
            // default one to SetGlobalCrossfadeFilterCallback. The two per-scene displays go to
            // the selected-cue and global store/recall filter callbacks. Each += follows the Add
            // that assigns the field, for the same reason as SetBaseColour above.
            m_selectedCueCrossfadeDisplay.InputCallback += SetSelectedCueCrossfadeFilterCallback;
            m_assignerFunctions.Add(
                m_defaultCrossfadeDisplay = new CrossfadeFilterDisplayAssignerFunction("Default Crossfade Filter", AssignerRegularity.Slow, 0, 0));
            m_defaultCrossfadeDisplay.InputCallback += SetGlobalCrossfadeFilterCallback;
            // The per-scene filter displays and the input and output action functions below are
            // built from a name alone, without the regularity and the two zero arguments the other
            // functions take.
            m_assignerFunctions.Add(m_slectedCueStoreRecallFilterDisplay =
                                        new PerSceneFilterDisplayAssignerFunction(
                                            "Selected Cue Store Recall Filter"));
            m_slectedCueStoreRecallFilterDisplay.InputCallback += SetSelectedCueStoreRecallFilterCallback;
            m_assignerFunctions.Add(m_fineGlobalFilterDisplay = new PerSceneFilterDisplayAssignerFunction("Global Filter Fine"));
            m_fineGlobalFilterDisplay.InputCallback += SetGlobalStoreRecallFilterCallback;
            m_assignerFunctions.Add(m_selectedCueInputActions = new InputActionsAssignerFunction("Selected Cue Input Actions"));
            m_assignerFunctions.Add(m_selectedCueOutputActions = new OutputActionsAssignerFunction("Selected Cue Output Actions"));
            // The selected-cue text display starts with Selected Cue as its value and also uses
            // that string as its legend.
            m_assignerFunctions.Add(m_selectedCueTextDisplay = new StringDisplayAssignerFunction("Selected Cue Text", AssignerRegularity.Slow, 0, 0,
                new TextValueEventArgs("Selected Cue"), new[] { "Selected Cue" }));
            // This subscribes to the filter object m_crossfadeDefaults rather than to a display
            // function. DefaultCrossfadeFilterChanged therefore runs whenever that object raises
            // FilterChanged, whatever caused the change.
            m_crossfadeDefaults.FilterChanged += DefaultCrossfadeFilterChanged;
            // The recall mode is exposed as an enum function built from RecallMode and the
            // CueNavigatorRecallMode handler. The two EnumToSwitch objects below present the same
            // setting as separate switches.
            m_assignerFunctions.Add(m_recallModeDisplay =
                                        new EventEnumAssignerFunction<AutomationSceneRecallMode>(
                                            "Cue Navigator Recall Mode",
                                            AssignerRegularity.Slow,
                                            0,
                                            0,
                                            RecallMode,
                                            CueNavigatorRecallMode));
            // Each EnumToSwitch repeats the enum function's name as its first argument. Its list
            // gives the value the switch stands for, and its dictionary gives an LED state for
            // every enum value. Example: with the mode at Accumulative, this Simple map yields Off
            // and the next map yields On.
            new EnumToSwitch<AutomationSceneRecallMode>(
                "Cue Navigator Recall Mode",
                AssignerRegularity.Slow,
                0,
                0,
                "Cue Navigator Recall Mode Simple",
                new[] { "Sim", "Simple" },
                new List<AutomationSceneRecallMode> { AutomationSceneRecallMode.Simple, },
                new Dictionary<AutomationSceneRecallMode, LedValueEventArgs>
                    {
                        { AutomationSceneRecallMode.Simple, LedValueEventArgs.On },
                        { AutomationSceneRecallMode.Accumulative, LedValueEventArgs.Off },
                    });
            // This dictionary swaps On and Off relative to the Simple one, so for either recall
            // mode exactly one of the two switches is lit.
            new EnumToSwitch<AutomationSceneRecallMode>(
                "Cue Navigator Recall Mode",
                AssignerRegularity.Slow,
                0,
                0,
                "Cue Navigator Recall Mode RolledUp",
                new[] { "Acc", "Accumulative" },
                new List<AutomationSceneRecallMode> { AutomationSceneRecallMode.Accumulative, },
                new Dictionary<AutomationSceneRecallMode, LedValueEventArgs>
                    {
                        { AutomationSceneRecallMode.Simple, LedValueEventArgs.Off },
                        { AutomationSceneRecallMode.Accumulative, LedValueEventArgs.On },
                    });

            // The operation mode follows the same pattern with three modes, built from
            // OperationMode and the CueNavigatorOperationMode handler. Its switch legends come
            // from CueManagerModeHelper.ToLegends instead of literal arrays.
            m_assignerFunctions.Add(m_cueManagerOpeationMode =
                                        new EventEnumAssignerFunction<CueManagerMode>(
                                            "Cue Navigator Operation Mode",
                                            AssignerRegularity.Slow,
                                            0,
                                            0,
                                            OperationMode,
                                            CueNavigatorOperationMode));
            // Across the three dictionaries each mode maps to On in exactly one of them. For
            // example, with Theatre selected, the Concert map gives Off, the Theatre map gives On
            // and the Hybrid map gives Off.
            new EnumToSwitch<CueManagerMode>(
                "Cue Navigator Operation Mode",
                AssignerRegularity.Slow,
                0,
                0,
                "Cue Navigator Operation Mode Concert",
                CueManagerModeHelper.ToLegends(CueManagerMode.Concert),
                new List<CueManagerMode> { CueManagerMode.Concert, },
                new Dictionary<CueManagerMode, LedValueEventArgs>
                    {
                        { CueManagerMode.Concert, LedValueEventArgs.On },
                        { CueManagerMode.Theatre, LedValueEventArgs.Off },
                        { CueManagerMode.Hybrid, LedValueEventArgs.Off },
                    });
            new EnumToSwitch<CueManagerMode>(
                "Cue Navigator Operation Mode",
                AssignerRegularity.Slow,
                0,
                0,
                "Cue Navigator Operation Mode Theatre",
                CueManagerModeHelper.ToLegends(CueManagerMode.Theatre),
                new List<CueManagerMode> { CueManagerMode.Theatre, },
                new Dictionary<CueManagerMode, LedValueEventArgs>
                    {
                        { CueManagerMode.Concert, LedValueEventArgs.Off },
                        { CueManagerMode.Theatre, LedValueEventArgs.On },
                        { CueManagerMode.Hybrid, LedValueEventArgs.Off },
                    });
            new EnumToSwitch<CueManagerMode>(
                "Cue Navigator Operation Mode",
                AssignerRegularity.Slow,
                0,
                0,
                "Cue Navigator Operation Mode Hybrid",
                CueManagerModeHelper.ToLegends(CueManagerMode.Hybrid),
                new List<CueManagerMode> { CueManagerMode.Hybrid, },
                new Dictionary<CueManagerMode, LedValueEventArgs>
                    {
                        { CueManagerMode.Concert, LedValueEventArgs.Off },
                        { CueManagerMode.Theatre, LedValueEventArgs.Off },
                        { CueManagerMode.Hybrid, LedValueEventArgs.On },
                    });

            // A read-only string list created with a null value and the legend Mode; nothing in
            // this method fills it with a value.
            m_assignerFunctions.Add(m_cueNavigatorOperationModeName =
                                        new ReadonlyStringListAssignerFunction("Cue Navigator Mode Name"
                                                                               , AssignerRegularity.Slow
                                                                               ,0
                                                                               ,0
                                                                               , null
                                                                               , new string[] { "Mode"} 
                                                                               ));

            // These four bulk switches disable or enable all input or output actions. Each carries
            // three legends, from an abbreviation up to a full phrase, and none is kept in a
            // field.
            m_assignerFunctions.Add(new EventTriggerSwitchAssignerFunction(
                "Cue Navigator DisableAllInputs",
                AssignerRegularity.Slow,
                0, 0, new[] { "DAI", "DisableInputs", "Disable All Inputs" }, DisableAllInputActions));
            m_assignerFunctions.Add(new EventTriggerSwitchAssignerFunction(
                "Cue Navigator EnableAllInputs",
                AssignerRegularity.Slow,
                0, 0, new[] { "EAI", "EnableInputs", "Enable All Inputs" }, EnableAllInputActions));
            m_assignerFunctions.Add(new EventTriggerSwitchAssignerFunction(
                "Cue Navigator DisableAllOutputs",
                AssignerRegularity.Slow,
                0, 0, new[] { "DAO", "DisableOutputs", "Disable All Outputs" }, DisableAllOutputActions));
            m_assignerFunctions.Add(new EventTriggerSwitchAssignerFunction(
                "Cue Navigator EnableAllOutputs",
                AssignerRegularity.Slow,
                0, 0, new[] { "EAO", "EnableOutputs", "Enable All Outputs" }, EnableAllOutputActions));
            m_assignerFunctions.Add(m_cueNavigatorScroll = new CueNavigatorScrollAssignerFunction("Cue Navigator Scroll", AssignerRegularity.Slow, 0, 0, this));
            // The preview-mode indicator starts as False. It is created whether or not preview
            // support is enabled, unlike m_cueNavigatorPreview above.
            m_assignerFunctions.Add(m_previewModeEnabled = new ReadonlyBoolAssignerFunction("Automation Preview Mode", AssignerRegularity.Slow, 0, 0, BoolValueEventArgs.False, new[] { "PREV", "PreviewEnabled" }));
        }
    }
}
