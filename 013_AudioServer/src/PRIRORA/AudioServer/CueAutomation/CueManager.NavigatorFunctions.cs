/*
 * Builds the cue navigator's per-console control surface: AttachDatabase creates the assigner
 * functions, ties each button press, enum change or display edit to a CueManager method, and adds
 * them to the nextFont collection. Trigger switches hand control to handlers such as
 * ConnectAssembly or ResolvePage. The crossfade and recall filter displays send edits back through
 * InputCallback lambdas. Many functions are also kept in fields so the rest of the class can reach
 * them. The recall mode and operation mode enums each get one switch per value, lit only while
 * that value is current.
 */
using System;
using System.Collections.Generic;

using AudioServer;
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.EventManagement;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.UtilsLib;
using PRIRORA.AudioServer.Snapshots;
using AssemblyLayout = global::AudioServer.AssemblyLayout;
using PluginAttribute = global::AudioServer.PluginAttribute;

namespace PRIRORA.AudioServer.CueAutomation
{
    public partial class CueManager : Singleton<CueManager>, IProjectItem, IProjectCallback, IIOActionProvider, IGrantsDspConnectionPermission
    {
        /// <summary>
        /// Setup is all in one method, and the field assignments inside each Add call mean that
        /// later code reading these fields sees the instances registered here.
        /// </summary>
        private void AttachDatabase()
        {
            // ClearAction is called before any function is created or added, so whatever it resets
            // happens ahead of the new registrations.
            ClearAction();

            // Every trigger follows the same argument order: function name, PerConsole regularity,
            // two zeros, the legend array, then the CueManager method called on press.
            nextFont.Add(captionDisposed = new EventTriggerSwitchAssignerFunction("Cue Navigator New", AssignerRegularity.PerConsole, 0, 0, new[] { "New" }, ConnectAssembly, null, null, LedStatus.Off, 0));
            nextFont.Add(parentSyncObject = new EventTriggerSwitchAssignerFunction("Cue Navigator Store", AssignerRegularity.PerConsole, 0, 0, new[] { "Store" }, BuildStream, null, null, null, 0));


            // Store and Auto Store are the only triggers here given a base colour, blue and orange
            // respectively, each with the flag set to true.
            parentSyncObject.SetBaseColour( LedColourType.Blue, true );
            nextFont.Add(rootWindow = new EventTriggerSwitchAssignerFunction("Cue Navigator Fire", AssignerRegularity.PerConsole, 0, 0, new[] { "GO" }, ResolvePage, null, null, null, 0));

            // The Led variant takes a single legend string plus two LedStatus values, here On then
            // Off, where the plain trigger takes a legend array and null slots.
            nextFont.Add(userDataMap = new LedEventTriggerSwitchAssignerFunction("Cue Navigator Undo Fire", AssignerRegularity.PerConsole, 0, 0, "Undo Fire", ChangeBookmark, LedStatus.On, LedStatus.Off));
            nextFont.Add(addressCollection = new EventTriggerSwitchAssignerFunction("Cue Navigator Fire Next", AssignerRegularity.PerConsole, 0, 0, new[] { "Fire Next" }, DeleteServer, null, null, null, 0));
            nextFont.Add(rootManager = new EventTriggerSwitchAssignerFunction("Cue Navigator Fire Prev", AssignerRegularity.PerConsole, 0, 0, new[] { "Fire Prev" }, SaveOptions, null, null, null, 0));


            nextFont.Add(valuesHandle = new LedEventTriggerSwitchAssignerFunction("Cue Navigator Up", AssignerRegularity.PerConsole, 0, 0, "Up", DisableFile, LedStatus.On, LedStatus.Off));
            nextFont.Add(firstPropStore = new LedEventTriggerSwitchAssignerFunction("Cue Navigator Down", AssignerRegularity.PerConsole, 0, 0, "Down", SelectDirectory, LedStatus.On, LedStatus.Off));
            nextFont.Add(logLength = new EventTriggerSwitchAssignerFunction("Cue Navigator Home", AssignerRegularity.PerConsole, 0, 0, new[] { "Home" }, SplitNode, null, null, null, 0));
            // Select Next and Select Previous are added without being stored in a field, so they
            // can only be reached through nextFont.
            nextFont.Add(new LedEventTriggerSwitchAssignerFunction("Cue Navigator Select Next", AssignerRegularity.PerConsole, 0, 0, "Next", TestQueue, LedStatus.On, LedStatus.Off));
            nextFont.Add(new LedEventTriggerSwitchAssignerFunction("Cue Navigator Select Previous", AssignerRegularity.PerConsole, 0, 0, "Previous", ViewFile, LedStatus.On, LedStatus.Off));

            // Preview is a stateful switch that starts Off with an orange colour. It is stored in
            // queryCache, but this method does not add it to nextFont.
            queryCache = new EventSwitchAssignerFunction("Cue Navigator Preview", AssignerRegularity.PerConsole, 0, 0, new string[] { "Preview" }, ReplaceSolution, LedStatus.Off, LedColourType.Orange);
            // Both output and input validity are set to valid for Preview, which no other function
            // in this method receives.
            queryCache.SetOutputValidity(OutputValidity.OutputValid, true);
            queryCache.SetInputValidity(InputValidity.InputValid, true);

            // Group is a read-only LED starting Off, with no handler, so only code holding
            // valuesInstance can change it.
            nextFont.Add(valuesInstance = new ReadonlyLedAssignerFunction("Cue Navigator Group", AssignerRegularity.PerConsole, 0, 0, LedStatus.Off));
            nextFont.Add(windowEnabled = new EventTriggerSwitchAssignerFunction("Cue Navigator Abs", AssignerRegularity.PerConsole, 0, 0, new[] { "Abs" }, FreePartition, null, null, null, 0));
            nextFont.Add(lastName = new EventTriggerSwitchAssignerFunction("Cue Navigator Rel", AssignerRegularity.PerConsole, 0, 0, new[] { "Rel" }, FormatPane, null, null, null, 0));
            nextFont.Add(nextManager = new EventTriggerSwitchAssignerFunction("Cue Navigator Group Edit", AssignerRegularity.PerConsole, 0, 0, new[] { "Group Edit" }, ChangeImage, null, null, null, 0));
            nextFont.Add(lastPropStore = new EventTriggerSwitchAssignerFunction("Cue Navigator Group Edit From Press", AssignerRegularity.PerConsole, 0, 0, new[] { "Group Edit From Press" }, ConnectSolution, null, null, null, 0));
            // Group Mode carries two legends, the short "GpMd" and the full "Group Mode", and the
            // same press handler serves both.
            nextFont.Add(parentId = new EventTriggerSwitchAssignerFunction("Cue Navigator Group Mode", AssignerRegularity.PerConsole, 0, 0, new[] { "GpMd", "Group Mode" }, OpenOutline, null, null, null, 0));
            nextFont.Add(valuesCount = new EventTriggerSwitchAssignerFunction("Cue Navigator Auto Store", AssignerRegularity.PerConsole, 0, 0, new[] { "Auto Store" }, GenerateAction, null, null, null, 0));
            valuesCount.SetBaseColour(LedColourType.Orange, true);

            nextFont.Add(rootPath = new EventTriggerSwitchAssignerFunction("Cue Navigator Auto ID", AssignerRegularity.PerConsole, 0, 0, new[] { "Auto ID" }, SplitEmulator, null, null, null, 0));
            nextFont.Add(lockHandle = new EventTriggerSwitchAssignerFunction("Cue Navigator Reorder Cue List", AssignerRegularity.PerConsole, 0, 0, new[] { "ReorderCueList" }, DeleteAspect, null, null, null, 0));
            // The display and, further down, the scroll function are given this CueManager
            // instance rather than a handler method.
            nextFont.Add(previousId = new IconFactory("Cue Navigator Display", AssignerRegularity.PerConsole, 0, 0, this));
            nextFont.Add(firstFont = new PluginAttribute("Cue Navigator List", AssignerRegularity.PerConsole, 0, 0));
            nextFont.Add(currentLine = new FormInfo("Cue Navigator Progress", AssignerRegularity.PerConsole, 0, 0));
            nextFont.Add(parentLock = new CrossfadeFilterDisplayAssignerFunction("Selected Cue Crossfade Filter", AssignerRegularity.PerConsole, 0, 0));
            // Each lambda drops the sender and forwards only the event args, so the handler cannot
            // tell which display raised the edit. The selected-cue crossfade display goes to
            // ExtractStream, and the default crossfade display goes to DeletePage.
            parentLock.InputCallback += (sender, e) => ExtractStream(e);
            nextFont.Add(rootMessage = new CrossfadeFilterDisplayAssignerFunction("Default Crossfade Filter", AssignerRegularity.PerConsole, 0, 0));
            rootMessage.InputCallback += (sender, e) => DeletePage(e);
            // The per-scene filter displays take their arguments in a different order, with the
            // zero before the regularity.
            nextFont.Add(idToken = new PerSceneFilterDisplayAssignerFunction("Selected Cue Store Recall Filter", 0, AssignerRegularity.PerConsole, 0));
            idToken.InputCallback += (sender, e) => UncheckTreeNode(e);
            nextFont.Add(activeManager = new PerSceneFilterDisplayAssignerFunction("Global Filter Fine", 0, AssignerRegularity.PerConsole, 0));
            activeManager.InputCallback += (sender, e) => ClearContext(e);
            nextFont.Add(fontToken = new InputActionsAssignerFunction("Selected Cue Input Actions", AssignerRegularity.PerConsole, 0, 0));
            nextFont.Add(propStore = new OutputActionsAssignerFunction("Selected Cue Output Actions", AssignerRegularity.PerConsole, 0, 0));
            // The text display starts with the value "Selected Cue" and shows the same string as
            // its legend.
            nextFont.Add(propStoreEnabled = new StringDisplayAssignerFunction("Selected Cue Text", AssignerRegularity.PerConsole, 0, 0, new TextValueEventArgs("Selected Cue"), new[] { "Selected Cue" }));
            // The subscription is added on every call, so calling AttachDatabase twice would make
            // GenerateAssistant run twice for each FilterChanged.
            outputInstance.FilterChanged += GenerateAssistant;


            // The recall-mode enum function takes two CueManager methods, TestXmlFile and
            // ExitProcess, instead of a single press handler.
            nextFont.Add(generatorMap = new EventEnumAssignerFunction<AutomationSceneRecallMode>("Cue Navigator Recall Mode", AssignerRegularity.PerConsole, 0, 0, TestXmlFile, ExitProcess));
            // Each EnumToSwitch reuses the enum function's name and maps every enum value to an
            // LED state. For example, this Simple switch gets On when the mode is Simple and Off
            // when it is RolledUp. The next switch, labelled "Acc"/"Accumulative", has the
            // opposite mapping.
            new EnumToSwitch<AutomationSceneRecallMode>("Cue Navigator Recall Mode", AssignerRegularity.PerConsole, 0, 0, "Cue Navigator Recall Mode Simple", new[] { "Sim", "Simple" }, new List<AutomationSceneRecallMode> { AutomationSceneRecallMode.Simple }, new Dictionary<AutomationSceneRecallMode, LedValueEventArgs> { { AutomationSceneRecallMode.Simple, LedValueEventArgs.On }, { AutomationSceneRecallMode.RolledUp, LedValueEventArgs.Off } }, AssignerFunctionLocation.Here, null, null, null, true);
            new EnumToSwitch<AutomationSceneRecallMode>("Cue Navigator Recall Mode", AssignerRegularity.PerConsole, 0, 0, "Cue Navigator Recall Mode RolledUp", new[] { "Acc", "Accumulative" }, new List<AutomationSceneRecallMode> { AutomationSceneRecallMode.RolledUp }, new Dictionary<AutomationSceneRecallMode, LedValueEventArgs> { { AutomationSceneRecallMode.Simple, LedValueEventArgs.Off }, { AutomationSceneRecallMode.RolledUp, LedValueEventArgs.On } }, AssignerFunctionLocation.Here, null, null, null, true);

            nextFont.Add(fontMap = new EventEnumAssignerFunction<CueManagerMode>("Cue Navigator Operation Mode", AssignerRegularity.PerConsole, 0, 0, SaveGroup, FindSymbol));
            // The operation-mode legends come from CueManagerModeHelper.ToLegends, and each of the
            // three maps lights exactly one of Concert, Theatre or Hybrid.
            new EnumToSwitch<CueManagerMode>("Cue Navigator Operation Mode", AssignerRegularity.PerConsole, 0, 0, "Cue Navigator Operation Mode Concert", CueManagerModeHelper.ToLegends(CueManagerMode.Concert), new List<CueManagerMode> { CueManagerMode.Concert }, new Dictionary<CueManagerMode, LedValueEventArgs> { { CueManagerMode.Concert, LedValueEventArgs.On }, { CueManagerMode.Theatre, LedValueEventArgs.Off }, { CueManagerMode.Hybrid, LedValueEventArgs.Off } }, AssignerFunctionLocation.Here, null, null, null, true);
            new EnumToSwitch<CueManagerMode>("Cue Navigator Operation Mode", AssignerRegularity.PerConsole, 0, 0, "Cue Navigator Operation Mode Theatre", CueManagerModeHelper.ToLegends(CueManagerMode.Theatre), new List<CueManagerMode> { CueManagerMode.Theatre }, new Dictionary<CueManagerMode, LedValueEventArgs> { { CueManagerMode.Concert, LedValueEventArgs.Off }, { CueManagerMode.Theatre, LedValueEventArgs.On }, { CueManagerMode.Hybrid, LedValueEventArgs.Off } }, AssignerFunctionLocation.Here, null, null, null, true);
            new EnumToSwitch<CueManagerMode>("Cue Navigator Operation Mode", AssignerRegularity.PerConsole, 0, 0, "Cue Navigator Operation Mode Hybrid", CueManagerModeHelper.ToLegends(CueManagerMode.Hybrid), new List<CueManagerMode> { CueManagerMode.Hybrid }, new Dictionary<CueManagerMode, LedValueEventArgs> { { CueManagerMode.Concert, LedValueEventArgs.Off }, { CueManagerMode.Theatre, LedValueEventArgs.Off }, { CueManagerMode.Hybrid, LedValueEventArgs.On } }, AssignerFunctionLocation.Here, null, null, null, true);


            // The mode name display starts with a null value and only the legend "Mode".
            nextFont.Add(nextLine = new ReadonlyStringListAssignerFunction("Cue Navigator Mode Name", AssignerRegularity.PerConsole, 0, 0, null, new[] { "Mode" }));

            // The four bulk input and output switches are not kept in fields. Each has three
            // legends, from the short code to the full wording.
            nextFont.Add(new EventTriggerSwitchAssignerFunction("Cue Navigator DisableAllInputs", AssignerRegularity.PerConsole, 0, 0, new[] { "DAI", "DisableInputs", "Disable All Inputs" }, TestPane, null, null, null, 0));
            nextFont.Add(new EventTriggerSwitchAssignerFunction("Cue Navigator EnableAllInputs", AssignerRegularity.PerConsole, 0, 0, new[] { "EAI", "EnableInputs", "Enable All Inputs" }, RebuildPath, null, null, null, 0));
            nextFont.Add(new EventTriggerSwitchAssignerFunction("Cue Navigator DisableAllOutputs", AssignerRegularity.PerConsole, 0, 0, new[] { "DAO", "DisableOutputs", "Disable All Outputs" }, DisposeAspect, null, null, null, 0));
            nextFont.Add(new EventTriggerSwitchAssignerFunction("Cue Navigator EnableAllOutputs", AssignerRegularity.PerConsole, 0, 0, new[] { "EAO", "EnableOutputs", "Enable All Outputs" }, AddReference, null, null, null, 0));


            nextFont.Add(nextCaption = new AssemblyLayout("Cue Navigator Scroll", AssignerRegularity.PerConsole, 0, 0, this));
            // The preview-mode indicator is read-only and starts False, so only code holding
            // activeMessage can update it.
            nextFont.Add(activeMessage = new ReadonlyBoolAssignerFunction("Automation Preview Mode", AssignerRegularity.PerConsole, 0, 0, BoolValueEventArgs.False, new[] { "PREV", "PreviewEnabled" }));
        }
    }
}
