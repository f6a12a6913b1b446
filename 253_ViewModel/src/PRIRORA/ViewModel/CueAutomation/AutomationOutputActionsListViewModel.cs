/*
 * Keeps one lazily created view model that mirrors the output actions (MIDI, GPO or event) of the
 * currently selected cue and sends edits back through two assigner controls. Action lists for the
 * cue arrive in OnSelectedCueOutputActions and are stored under m_cueActionsLock.
 * SelectedActionSettings reads them, and the Refresh methods use its result to fill the base
 * class's selected-action properties for each action type. Edits flow the other way:
 * ApplyCurrentSettings and ArmOneShot build an action from those properties and send a set or
 * delete command addressed by cue id and zero-based action index, while the fire point is edited
 * locally and sent separately by SendFirePoint. A second control brings live GPI states for all
 * ports, matched by the selected action's routing source uid, and carries GPO test states out.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AssignerLib;
using Microsoft.Win32;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.Utils;
using PRIRORA.Utils.MVVM;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.NetworkTypes.OutputActionLib;
using PRIRORA.NetworkTypes.MidiLib;
using PRIRORA.NetworkTypes.EventLib;

namespace PRIRORA.ViewModel.CueAutomation
{
    public sealed class AutomationOutputActionsListViewModel : ActionsListViewModel<OutputActionType>
    {
        /// <summary>
        /// Control on which the selected cue's output action list arrives and through which set,
        /// delete and fire-point commands for that cue are sent.
        /// </summary>
        private readonly AutoEventAssignerControl m_selectedCueOutputActionsControl;

        /// <summary>
        /// Number of GPO slots per action. It sizes every per-slot list and bounds GPO numbers,
        /// which run 1 to 12 while list indexes run 0 to 11.
        /// </summary>
        public const int MaxGpos = 12;
        public const Gpo.State DefaultGpiMode = Gpo.State.On;
 
        /// <summary>
        /// Control used both to receive live GPI states for all ports and to send test GPO states
        /// to one port.
        /// </summary>
        private readonly AutoEventAssignerControl m_allPortsGpoStatesControl;
        /// <summary>
        /// Guards m_selectedCueActions, which the assigner callback replaces and the UI-facing
        /// properties read and edit.
        /// </summary>
        private readonly object m_cueActionsLock = new object();
    
        /// <summary>
        /// Latest action list received for the selected cue. It stays null until the first one
        /// arrives, and until then the selected-action reads fall back to defaults.
        /// </summary>
        private OutputActionsListValueEventArgs m_selectedCueActions;
        /// <summary>
        /// One GPO state per slot, indexed by GPO number minus one; BuildGpioOutputAction indexes
        /// it up to MaxGpos - 1.
        /// </summary>
        private List<Gpo.State> m_selectedActionGpoMode;
        private GpiStatesListValueEventArgs m_latestLiveGpiStates;

        #region construction and initialisation

        /// <summary>
        /// The base class is sized with MaxGpos slots, and the selected-action properties are reset
        /// before either control exists. Each control gets its DisplayChanged handler before it is
        /// handed to the assigner under its name, per console.
        /// </summary>
        private AutomationOutputActionsListViewModel()
            : base(MaxGpos)
        {
            ResetSelectedActionProperties();

            m_selectedCueOutputActionsControl = new AutoEventAssignerControl("SelectedCueOutputActions", AssignerRegularity.PerConsole);
            m_selectedCueOutputActionsControl.DisplayChanged += OnSelectedCueOutputActions;
            Assigner.TheAssigner.AssignByName(m_selectedCueOutputActionsControl, "Selected Cue Output Actions", AssignerRegularity.PerConsole, 0, 0);

            m_allPortsGpoStatesControl = new AutoEventAssignerControl("All Ports GPO States", AssignerRegularity.PerConsole);
            m_allPortsGpoStatesControl.DisplayChanged += OnAllPortsGpoStates;
            Assigner.TheAssigner.AssignByName(m_allPortsGpoStatesControl, "All Ports GPO States", AssignerRegularity.PerConsole, 0, 0);
        }

        /// <summary>
        /// Lazy builds the single instance on the first read of Instance, and only once even across
        /// threads; the private constructor keeps other code from making more.
        /// </summary>
        private static readonly Lazy<AutomationOutputActionsListViewModel> s_instance =
            new Lazy<AutomationOutputActionsListViewModel>(() => new AutomationOutputActionsListViewModel());
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("AutomationOutputActionsListViewModel");

        public static AutomationOutputActionsListViewModel Instance
        {
            get { return s_instance.Value; }
        }

        #endregion construction and initialisation

        #region selected action settings

        /// <summary>
        /// SelectedActionIndex is one-based, with 0 meaning no action, and the action shown at
        /// index n is stored under key n - 1; for example index 3 looks up key 2. The result is
        /// null for index 0, for no list yet, or for a missing key. The list reference is copied
        /// under the lock, and the lookup runs on that copy.
        /// </summary>
        private OutputActionEventArgs SelectedActionSettings
        {
            get
            {
                int index = SelectedActionIndex;
                if (index == 0)
                {
                    // NB: This function *can* return null because 0 is not a valid index
                    return null;
                }

                OutputActionsListValueEventArgs cueActions;
                lock (m_cueActionsLock)
                {
                    cueActions = m_selectedCueActions;
                }

                if (cueActions == null)
                {
                    // NB: Didn't recieve cue actions yet.
                    return null;
                }

                OutputActionEventArgs actionSettings;
                if (!cueActions.OutputActions.TryGetValue(index - 1, out actionSettings))
                {
                    return null;
                }
                return actionSettings;
            }
        }

        /// <summary>
        /// The getter uses the same one-based to zero-based mapping and returns BeforeSceneRecall
        /// when no action is selected or no list has arrived. The setter ignores index 0 and a
        /// missing list.
        /// </summary>
        public CueOutputActionFirePoint SelectedActionFirePoint
        {
            get
            {
                int index = SelectedActionIndex;
                if (index == 0)
                {
                    return CueOutputActionFirePoint.BeforeSceneRecall;
                }

                OutputActionsListValueEventArgs cueActions;
                lock (m_cueActionsLock)
                {
                    cueActions = m_selectedCueActions;
                }

                if (cueActions == null)
                {
                    s_trace.TraceEvent(TraceEventType.Information, 0,
                        "SelectedActionFirePoint: Selected Cue's action settings were null.");

                    return CueOutputActionFirePoint.BeforeSceneRecall;
                }

                return cueActions.OutputActionFirePoints[index - 1];
            }

            set
            {
                int index = SelectedActionIndex;
                if (index == 0)
                {
                    return;
                }
                lock (m_cueActionsLock)
                {
                    // The setter only edits the locally held cue actions and raises
                    // PropertyChanged; nothing is sent until SendFirePoint is called. If no cue
                    // actions have arrived yet, m_selectedCueActions is null and nothing is set.
                    if (m_selectedCueActions == null)
                    {
                        return;
                    }
                    m_selectedCueActions.OutputActionFirePoints[index - 1] = value;
                }
                OnPropertyChanged("SelectedActionFirePoint");
            }
        }

        /// <summary>
        /// Sends the fire point now held locally for the selected cue and zero-based action index,
        /// so call it after setting SelectedActionFirePoint.
        /// </summary>
        public void SendFirePoint()
        {
            m_selectedCueOutputActionsControl.Send(new SetOutputActionFirePointValueEventArgs(SelectedCueId,
                SelectedActionIndex-1, SelectedActionFirePoint));
        }

        /// <summary>
        /// Routing source uid of the selected action, taken from RoutingUids at index - 1. It is -1
        /// when no action is selected, no list has arrived or the array is too short; for example
        /// index 2 with a one-entry array gives -1.
        /// </summary>
        private int SelectedActionRoutingSourceUid
        {
            get
            {
                int index = SelectedActionIndex - 1;
                if (index >= 0)
                {
                    OutputActionsListValueEventArgs cueActions = m_selectedCueActions;
                    if (cueActions != null && (cueActions.RoutingUids.Length > index))
                    {
                        return cueActions.RoutingUids[index];
                    }
                }
                return -1;
            }
        }

        /// <summary>
        /// The setter replaces the whole list and raises PropertyChanged; changing an element of
        /// the list in place raises nothing.
        /// </summary>
        public List<Gpo.State> SelectedActionGpoMode
        {
            get { return m_selectedActionGpoMode; }
            set
            {
                m_selectedActionGpoMode = value;
                OnPropertyChanged("SelectedActionGpoMode");
            }
        }

        /// <summary>
        /// Set by OnAllPortsGpoStates. It becomes null when the last message from that control was
        /// not a GpiStatesListValueEventArgs.
        /// </summary>
        public GpiStatesListValueEventArgs LatestLiveGpiStates
        {
            get { return m_latestLiveGpiStates; }
            private set { m_latestLiveGpiStates = value; }
        }

        #endregion selected action settings

        #region helper functions

        /// <summary>
        /// The displayed one-based MIDI channel is turned zero-based, so channel 1 is built as 0.
        /// NoteOff always gets velocity 0. A command outside the four handled ones is logged and
        /// yields null.
        /// </summary>
        private MidiOutputActionEventArgs BuildMidiOutputAction()
        {
            int channel = SelectedActionMidiChannel.Value - 1;

            MidiMessage message;
            switch (SelectedActionMidiCommand)
            {
                case MidiMessage.Command.NoteOn:
                    message = MidiMessage.BuildNoteOn(
                        channel,
                        SelectedActionMidiNoteNumber.Value,
                        SelectedActionMidiNoteVelocity.Value);
                    break;
                case MidiMessage.Command.NoteOff:
                    message = MidiMessage.BuildNoteOff(
                        channel,
                        SelectedActionMidiNoteNumber.Value,
                        0);
                    break;
                case MidiMessage.Command.ProgramChange:
                    // The program number is displayed one-based and sent zero-based, so displayed
                    // 1 is sent as 0; RefreshMidiProperties adds the one back.
                    message = MidiMessage.BuildProgramChange(
                        channel,
                        // NB: See OutputActionCueManager.cs
                        (byte)(SelectedActionMidiProgramNumber.Value - 1));
                    break;
                case MidiMessage.Command.ControlChange:
                    message = MidiMessage.BuildControlChange(
                        channel,
                        SelectedActionMidiControlNumber.Value,
                        SelectedActionMidiControlValue.Value);
                    break;

                default:
                    s_trace.TraceEvent(TraceEventType.Error, 0,
                        "MidiSettings: unsupported MIDI command type {0}", SelectedActionMidiCommand);
                    return null;
            }

            // The armed, one-shot and all-channels flags come from the current properties, not
            // from the stored action.
            return new MidiOutputActionEventArgs(
                message, SelectedActionArmed, SelectedActionOneShot, SelectedActionAllMidiChannels);
        }

        /// <summary>
        /// A slot goes in only when it is both valid and marked in-out. The GPO number is the slot
        /// index plus one, so slot 0 becomes GPO 1 carrying SelectedActionGpoMode[0]. All three
        /// per-slot lists must hold at least MaxGpos entries.
        /// </summary>
        private GpioOutputActionEventArgs BuildGpioOutputAction()
        {
            // NB: Request states for enabled GPOs only
            GpoCollection gpos = new GpoCollection();
            for (int i = 0; i < MaxGpos; ++i)
            {
                if (SelectedActionGpiValid[i] && SelectedActionGpiInOut[i])
                {
                    gpos.AddGpo(new Gpo(i + 1, SelectedActionGpoMode[i]));
                }
            }
            return new GpioOutputActionEventArgs(gpos, SelectedActionArmed, SelectedActionOneShot);
        }

        /// <summary>
        /// Pairs the selected event's unique id with its module's unique id, together with the
        /// current armed and one-shot flags.
        /// </summary>
        private EventOutputActionEventArgs BuildEventOutputAction()
        {
            return new EventOutputActionEventArgs(new EventModuleInfo(
                SelectedActionEventUniqueId, SelectedActionEventModuleUniqueId),
                SelectedActionArmed, SelectedActionOneShot);
        }
        #endregion helper functions

        #region test gpis

        /// <summary>
        /// outputNumber is zero-based and is sent as GPO outputNumber + 1, so 0 sets GPO 1. The
        /// target is the selected action's routing source uid, which is -1 when none is known.
        /// </summary>
        public void TestGpiOutput(int outputNumber, Gpo.State gpoState)
        {
            m_allPortsGpoStatesControl.Send(new GpoSetStatesValueEventArgs(
                SelectedActionRoutingSourceUid, new GpoCollection(new Gpo(outputNumber + 1, gpoState))));
        }

        #endregion test gpis

        /// <summary>
        /// Addresses a command by the selected cue id and the zero-based action index,
        /// SelectedActionIndex - 1.
        /// </summary>
        private OutputActionCmdEventArgs BuildOutputActionCmd(OutputActionCmdData cmdData)
        {
            return new OutputActionCmdEventArgs(SelectedCueId, SelectedActionIndex - 1, cmdData);
        }

        #region ActionsListViewModel overrides
        /// <summary>
        /// Unknown and None send a delete for the selected action. Midi, Gpo and Event send a set
        /// built from the current properties. Any other type sends nothing.
        /// </summary>
        public override void ApplyCurrentSettings()
        {
            switch (SelectedActionType)
            {
                default:
                    return;

                case OutputActionType.Unknown:
                case OutputActionType.None:
                    m_selectedCueOutputActionsControl.Send(BuildOutputActionCmd(new OutputActionCmdDataDelete()));
                    break;

                case OutputActionType.Midi:
                    m_selectedCueOutputActionsControl.Send(BuildOutputActionCmd(new OutputActionCmdDataSet(
                        BuildMidiOutputAction())));
                    break;

                case OutputActionType.Gpo:
                    m_selectedCueOutputActionsControl.Send(BuildOutputActionCmd(new OutputActionCmdDataSet(
                        BuildGpioOutputAction())));
                    break;

                case OutputActionType.Event:
                    m_selectedCueOutputActionsControl.Send(BuildOutputActionCmd(new OutputActionCmdDataSet(
                        BuildEventOutputAction())));
                    break;
            }
        }

        /// <summary>
        /// The whole refresh holds m_cueActionsLock. C# lock is re-entrant on one thread, so the
        /// nested locks in SelectedActionSettings and the Refresh methods do not block. The applied
        /// type comes from the runtime type of the stored action, with None when there is none.
        /// Types without their own refresh reset all selected-action properties.
        /// </summary>
        protected override void RefreshSelectedActionProperties()
        {
            lock (m_cueActionsLock)
            {
                OutputActionEventArgs actionSettings = SelectedActionSettings;
                if (actionSettings == null)
                {
                    SetAppliedActionType(OutputActionType.None);
                }
                else
                {
                    // The armed and one-shot flags are copied for every stored action, before its
                    // type is checked.
                    SelectedActionArmed = actionSettings.Armed;
                    SelectedActionOneShot = actionSettings.OneShot;

                    if (actionSettings is MidiOutputActionEventArgs)
                    {
                        SetAppliedActionType(OutputActionType.Midi);
                    }
                    else if (actionSettings is GpioOutputActionEventArgs)
                    {
                        SetAppliedActionType(OutputActionType.Gpo);
                    }
                    else if (actionSettings is EventOutputActionEventArgs)
                    {
                        SetAppliedActionType(OutputActionType.Event);
                    }
                    else
                    {
                        s_trace.TraceEvent(TraceEventType.Error, 0,
                        "Unknown Output Action type {0}", actionSettings);
                        SetAppliedActionType(OutputActionType.Unknown);
                    }
                }

                switch (AppliedSelectedActionType)
                {
                    case OutputActionType.Midi:
                        RefreshMidiProperties();
                        break;
                    case OutputActionType.Gpo:
                        RefreshGpiProperties();
                        break;
                    case OutputActionType.Event:
                        RefreshEventProperties();
                        break;


                    default:
                        ResetSelectedActionProperties();
                        break;
                }
            }
        }

        /// <summary>
        /// Reverses BuildMidiOutputAction: the stored channel is shown one-based, so 0 is shown as
        /// 1. A missing MIDI action or an unknown command is logged and resets only the MIDI
        /// properties.
        /// </summary>
        private void RefreshMidiProperties()
        {
            lock (m_cueActionsLock)
            {
                MidiOutputActionEventArgs midi = SelectedActionSettings as MidiOutputActionEventArgs;
                if (midi != null)
                {
                    SelectedActionAllMidiChannels = midi.SendToAllChannels;

                    SelectedActionMidiCommand = midi.Message.GetCommand();
                    SelectedActionMidiChannel.Display((byte)(midi.Message.Channel + 1));

                    switch (SelectedActionMidiCommand)
                    {
                        case MidiMessage.Command.NoteOff:
                        case MidiMessage.Command.NoteOn:
                            SelectedActionMidiNoteNumber.Display(midi.Message.GetNote());
                            SelectedActionMidiNoteVelocity.Display(midi.Message.GetVelocity());
                            break;

                        // A stored program 0 is shown as 1, matching the minus one in
                        // BuildMidiOutputAction.
                        case MidiMessage.Command.ProgramChange:
                            // NB: See OutputActionCueManager.cs
                            SelectedActionMidiProgramNumber.Display((byte)(midi.Message.GetProgram() + 1));
                            break;

                        case MidiMessage.Command.ControlChange:
                            SelectedActionMidiControlNumber.Display(midi.Message.GetControllerNumber());
                            SelectedActionMidiControlValue.Display(midi.Message.GetControllerValue());
                            break;

                        default:
                            s_trace.TraceEvent(TraceEventType.Error, 0,
                                "RefreshMidiProperties: Unknown MIDI message command.");
                            ResetSelectedActionMidiProperties();
                            break;
                    }
                }
                else
                {
                    s_trace.TraceEvent(TraceEventType.Error, 0,
                        "RefreshMidiProperties: expected MIDI data.");
                    ResetSelectedActionMidiProperties();
                }
            }
        }

        /// <summary>
        /// Every slot starts not in-out with state On, and each GPO in the stored action marks slot
        /// number - 1 as in-out and copies its state. For example, GPO 2 Off and GPO 13 set slot 1
        /// to in-out and Off, while 13 is logged and skipped. The live state is refreshed
        /// afterwards so it follows the selected action's routing source.
        /// </summary>
        private void RefreshGpiProperties()
        {
            lock (m_cueActionsLock)
            {
                GpioOutputActionEventArgs gpos = SelectedActionSettings as GpioOutputActionEventArgs;

                if (gpos == null)
                {
                    s_trace.TraceEvent(TraceEventType.Error, 0,
                        "RefreshGpiProperties: Expected GPI output data.");
                    return;
                }

                var gpoList = gpos.Message.GpoList;
                var gposStates = Enumerable.Repeat(Gpo.State.On, MaxGpos).ToList();
                var gpiInOutList = Enumerable.Repeat(false, MaxGpos).ToList();
                foreach (var gpo in gpoList)
                {
                    var gpoIndex = gpo.Number - 1;
                    if (gpoIndex < 0 ||
                        gpoIndex >= MaxGpos)
                    {
                        s_trace.TraceEvent(TraceEventType.Error, 0,
                            "RefreshGpiProperties: Unexpected GPI number {0}", gpo.Number);
                        continue;
                    }

                    gpiInOutList[gpoIndex] = true;
                    gposStates[gpoIndex] = gpo.Status;
                }

                // Fresh lists are assigned through the setters so that each change raises its
                // notification.
                SelectedActionGpiInOut = gpiInOutList;
                SelectedActionGpoMode = gposStates;

                RefreshSelectedActionGpiLiveState();
            }
        }

        /// <summary>
        /// Copies the event id. The module id is copied only when the message is an
        /// EventModuleInfo, and is -1 otherwise.
        /// </summary>
        private void RefreshEventProperties()
        {
            lock (m_cueActionsLock)
            {
                EventOutputActionEventArgs message = SelectedActionSettings as EventOutputActionEventArgs;

                if (message == null)
                {
                    s_trace.TraceEvent(TraceEventType.Error, 0,
                    "RefreshEventProperties: Expected Event output data");
                    return;
                }

                SelectedActionEventUniqueId = message.Message.EventUniqueId;
                EventModuleInfo eventModuleInfo = message.Message as EventModuleInfo;
                if (eventModuleInfo != null)
                {
                    SelectedActionEventModuleUniqueId = eventModuleInfo.EventModuleUniqueId;
                }
                else
                {
                    SelectedActionEventModuleUniqueId = -1;
                }
            }
        }


        /// <summary>
        /// After the base reset, every one of the MaxGpos slots goes back to On, which keeps the
        /// list length that BuildGpioOutputAction indexes.
        /// </summary>
        protected override void ResetSelectedActionGpiProperties()
        {
            base.ResetSelectedActionGpiProperties();
            SelectedActionGpoMode = Enumerable.Repeat(Gpo.State.On, MaxGpos).ToList();
        }

        /// <summary>
        /// Does nothing when no action is stored. The armed and one-shot properties are updated
        /// before the type checks, so they change even when nothing is sent: a selected type that
        /// is not Midi, Gpo or Event, or a stored action of another runtime type, returns without
        /// sending. Otherwise the stored message is reused with the new flags and sent as a set;
        /// the locally held list is left as is.
        /// </summary>
        public override void ArmOneShot(bool arm, bool oneShot)
        {
            OutputActionEventArgs actionSettings = SelectedActionSettings;
            if (actionSettings == null)
            {
                return;
            }

            SelectedActionArmed = arm;
            SelectedActionOneShot = oneShot;

            OutputActionEventArgs newActionSettings;
            switch (SelectedActionType)
            {
                default:
                    return;

                case OutputActionType.Midi:
                    MidiOutputActionEventArgs midi = actionSettings as MidiOutputActionEventArgs;
                    if (midi == null)
                    {
                        return;
                    }
                    // The MIDI message is kept from the stored action, but the all-channels flag
                    // comes from the current property.
                    newActionSettings = new MidiOutputActionEventArgs(midi.Message,
                        SelectedActionArmed, SelectedActionOneShot, SelectedActionAllMidiChannels);
                    break;

                case OutputActionType.Gpo:
                    GpioOutputActionEventArgs outputs = actionSettings as GpioOutputActionEventArgs;
                    if (outputs == null)
                    {
                        return;
                    }
                    newActionSettings = new GpioOutputActionEventArgs(outputs.Message,
                        SelectedActionArmed, SelectedActionOneShot);
                    break;

                case OutputActionType.Event:
                    EventOutputActionEventArgs eventData = actionSettings as EventOutputActionEventArgs;
                    if (eventData == null)
                    {
                        return;
                    }
                    newActionSettings = new EventOutputActionEventArgs(eventData.Message,
                        SelectedActionArmed, SelectedActionOneShot);
                    break;

                    
            }

            m_selectedCueOutputActionsControl.Send(BuildOutputActionCmd(
                new OutputActionCmdDataSet(newActionSettings)));
        }

        #endregion ActionsListViewModel overrides

        #region shared event helper functions

        /// <summary>
        /// Only OutputActionsListValueEventArgs are kept. They are stored under the lock, and
        /// SelectedCueId is then taken from the message through UpdateUI. Anything else is logged,
        /// and the previous list is kept.
        /// </summary>
        private void OnSelectedCueOutputActions(object sender, ValueEventArgs e)
        {
            s_trace.TraceEvent(TraceEventType.Information, 0, "Got {0}", e);

            OutputActionsListValueEventArgs message = e as OutputActionsListValueEventArgs;
            if (message != null)
            {
                lock (m_cueActionsLock)
                {
                    m_selectedCueActions = message;
                }

                UpdateUI(() =>
                {
                    SelectedCueId = message.CueUniqueId;
                }, false);
            }
            else
            {
                s_trace.TraceEvent(TraceEventType.Error, 0,
                    "Data not OutputActionsListValueEventArgs");
            }
        }

        /// <summary>
        /// The as cast turns any other message into null, and the refresh then resets the live
        /// state.
        /// </summary>
        private void OnAllPortsGpoStates(object sender, ValueEventArgs e)
        {
            LatestLiveGpiStates = e as GpiStatesListValueEventArgs;
            RefreshSelectedActionGpiLiveState();
        }

        /// <summary>
        /// Shows the first port entry whose uid equals the selected action's routing source uid. A
        /// null handler, null or empty states, or no match resets the live state.
        /// </summary>
        protected override void RefreshSelectedActionGpiLiveState()
        {
            GpiStatesListValueEventArgs handler = LatestLiveGpiStates;
            if (handler != null)
            {
                var gpiStates = handler.GpiStates;
                if (gpiStates != null &&
                    gpiStates.Count > 0)
                {
                    GpiStatesEventArgs gpiStateChanged = gpiStates.FirstOrDefault(IsSelectedActionRoutingSource);
                    if (gpiStateChanged != null)
                    {
                        SetSelectedActionGpiLiveState(gpiStateChanged.GpioCollection);
                        return;
                    }
                }
            }

            ResetSelectedActionGpiLiveState();
        }

        #endregion shared helper functions

        /// <summary>
        /// Unknown and None count as not configured; every other action type counts as configured.
        /// </summary>
        public override bool SelectedActionIsConfigured
        {
            get
            {
                switch (SelectedActionType)
                {
                    case OutputActionType.Unknown:
                    case OutputActionType.None:
                        return false;
                    default:
                        return true;
                }
            }
        }

        /// <summary>
        /// Matches a port entry against the uid from SelectedActionRoutingSourceUid, read again on
        /// each call.
        /// </summary>
        private bool IsSelectedActionRoutingSource(GpiStatesEventArgs gpiStates)
        {
            return gpiStates.GpioPortUid == SelectedActionRoutingSourceUid;
        }
    }
}
