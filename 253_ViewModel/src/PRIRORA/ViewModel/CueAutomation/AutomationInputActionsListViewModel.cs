using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.EventLib;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.NetworkTypes.InputActionLib;
using PRIRORA.NetworkTypes.MidiLib;
using PRIRORA.Severity;
using PRIRORA.Utils.MVVM;
using InputActionType = PRIRORA.IOActionManagement.InputActionManager.InputActionType;

namespace PRIRORA.ViewModel.CueAutomation
{
    /// <summary>
    /// The input actions of the selected cue, as the server's "Selected Cue Input Actions" function
    /// sends them: slot 0 is the cue's trigger time, the panel's actions are slots 1 and up. The
    /// selected slot's settings are edited here and applied (set or deleted) on the cue.
    /// </summary>
    public sealed class AutomationInputActionsListViewModel : ActionsListViewModel<InputActionType>
    {
        private static readonly Lazy<AutomationInputActionsListViewModel> s_instance =
            new Lazy<AutomationInputActionsListViewModel>(() => new AutomationInputActionsListViewModel());
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("AutomationInputActionsListViewModel");

        private readonly AutoEventAssignerControl m_selectedCueInputActionsControl;
        private readonly object m_cueActionsLock = new object();
        private InputActionsListValueEventArgs m_selectedCueActions;
        private List<Gpi.State> m_selectedActionGpiMode;

        private AutomationInputActionsListViewModel()
            : base(AutomationOutputActionsListViewModel.MaxGpos)
        {
            ResetSelectedActionProperties();

            m_selectedCueInputActionsControl = new AutoEventAssignerControl("SelectedCueInputActions", AssignerRegularity.PerConsole);
            m_selectedCueInputActionsControl.DisplayChanged += OnSelectedCueInputActions;
            Assigner.TheAssigner.AssignByName(m_selectedCueInputActionsControl, "Selected Cue Input Actions", AssignerRegularity.PerConsole, 0, 0);
        }

        public static AutomationInputActionsListViewModel Instance
        {
            get { return s_instance.Value; }
        }

        /// <summary>
        /// Per GPI, the edge the selected action fires on.
        /// </summary>
        public List<Gpi.State> SelectedActionGpiMode
        {
            get { return m_selectedActionGpiMode; }
            set
            {
                m_selectedActionGpiMode = value;
                OnPropertyChanged("SelectedActionGpiMode");
            }
        }

        private InputActionEventArgs SelectedActionSettings
        {
            get
            {
                int index = SelectedActionIndex;
                InputActionsListValueEventArgs cueActions;
                lock (m_cueActionsLock)
                {
                    cueActions = m_selectedCueActions;
                }

                InputActionEventArgs actionSettings;
                if (index <= 0 || cueActions == null || !cueActions.InputActions.TryGetValue(index, out actionSettings))
                {
                    return null;
                }
                return actionSettings;
            }
        }

        public override bool SelectedActionIsConfigured
        {
            get { return SelectedActionType != InputActionType.Unknown && SelectedActionType != InputActionType.None; }
        }

        /// <summary>
        /// None and Unknown delete the selected action on the cue; MIDI, GPI and event actions are
        /// set from the edited settings; any other type sends nothing.
        /// </summary>
        public override void ApplyCurrentSettings()
        {
            InputActionCmdData cmdData;
            switch (SelectedActionType)
            {
                case InputActionType.Unknown:
                case InputActionType.None:
                    cmdData = new InputActionCmdDataDelete();
                    break;
                case InputActionType.MidiInputAction:
                    MidiMessage message = BuildMidiMessage();
                    if (message == null)
                    {
                        return;
                    }
                    cmdData = new InputActionCmdDataSet(new MidiInputActionEventArgs(message,
                        SelectedActionArmed, SelectedActionOneShot, SelectedActionAllMidiChannels));
                    break;
                case InputActionType.GpiInputAction:
                    GpiCollection gpis = new GpiCollection();
                    for (int i = 0; i < MaxGpios; ++i)
                    {
                        if (SelectedActionGpiInOut[i])
                        {
                            gpis.AddGpi(new Gpi(i + 1, SelectedActionGpiMode[i]));
                        }
                    }
                    cmdData = new InputActionCmdDataSet(new GpioInputActionEventArgs(gpis, SelectedActionArmed, SelectedActionOneShot));
                    break;
                case InputActionType.EventInputAction:
                    cmdData = new InputActionCmdDataSet(new EventInputActionEventArgs(new EventModuleInfo(
                        SelectedActionEventUniqueId, SelectedActionEventModuleUniqueId), SelectedActionArmed, SelectedActionOneShot));
                    break;
                default:
                    return;
            }
            m_selectedCueInputActionsControl.Send(new InputActionCmdEventArgs(SelectedCueId, SelectedActionIndex, cmdData));
        }

        /// <summary>
        /// Sends the stored action of the selected slot again with the given flags; nothing when
        /// the slot holds no action.
        /// </summary>
        public override void ArmOneShot(bool arm, bool oneShot)
        {
            if (SelectedActionSettings == null)
            {
                return;
            }
            SelectedActionArmed = arm;
            SelectedActionOneShot = oneShot;
            m_selectedCueInputActionsControl.Send(new InputActionCmdEventArgs(SelectedCueId, SelectedActionIndex, new InputActionCmdDataSetEnabled(arm)));
            m_selectedCueInputActionsControl.Send(new InputActionCmdEventArgs(SelectedCueId, SelectedActionIndex, new InputActionCmdDataSetOneShot(oneShot)));
        }

        protected override void RefreshSelectedActionProperties()
        {
            lock (m_cueActionsLock)
            {
                InputActionEventArgs actionSettings = SelectedActionSettings;
                ResetSelectedActionProperties();
                if (actionSettings == null)
                {
                    SetAppliedActionType(InputActionType.None);
                    return;
                }

                SelectedActionArmed = actionSettings.Armed;
                SelectedActionOneShot = actionSettings.OneShot;

                MidiInputActionEventArgs midi = actionSettings as MidiInputActionEventArgs;
                GpioInputActionEventArgs gpio = actionSettings as GpioInputActionEventArgs;
                EventInputActionEventArgs eventAction = actionSettings as EventInputActionEventArgs;
                if (midi != null)
                {
                    SetAppliedActionType(InputActionType.MidiInputAction);
                    SelectedActionAllMidiChannels = midi.RespondToAllChannels;
                    SelectedActionMidiCommand = midi.Message.GetCommand();
                    SelectedActionMidiChannel.Display((byte)(midi.Message.Channel + 1));
                    switch (SelectedActionMidiCommand)
                    {
                        case MidiMessage.Command.NoteOff:
                        case MidiMessage.Command.NoteOn:
                            SelectedActionMidiNoteNumber.Display(midi.Message.GetNote());
                            SelectedActionMidiNoteVelocity.Display(midi.Message.GetVelocity());
                            break;
                        case MidiMessage.Command.ProgramChange:
                            SelectedActionMidiProgramNumber.Display((byte)(midi.Message.GetProgram() + 1));
                            break;
                        case MidiMessage.Command.ControlChange:
                            SelectedActionMidiControlNumber.Display(midi.Message.GetControllerNumber());
                            SelectedActionMidiControlValue.Display(midi.Message.GetControllerValue());
                            break;
                    }
                }
                else if (gpio != null)
                {
                    SetAppliedActionType(InputActionType.GpiInputAction);
                    List<bool> inOut = Enumerable.Repeat(false, MaxGpios).ToList();
                    List<Gpi.State> modes = Enumerable.Repeat(Gpi.State.RisingEdge, MaxGpios).ToList();
                    foreach (Gpi gpi in gpio.Message.GpiList.Where(g => g.Number >= 1 && g.Number <= MaxGpios))
                    {
                        inOut[gpi.Number - 1] = true;
                        modes[gpi.Number - 1] = gpi.Status;
                    }
                    SelectedActionGpiInOut = inOut;
                    SelectedActionGpiMode = modes;
                }
                else if (eventAction != null)
                {
                    SetAppliedActionType(InputActionType.EventInputAction);
                    SelectedActionEventUniqueId = eventAction.Message.EventUniqueId;
                    EventModuleInfo moduleInfo = eventAction.Message as EventModuleInfo;
                    SelectedActionEventModuleUniqueId = moduleInfo != null ? moduleInfo.EventModuleUniqueId : -1;
                }
                else
                {
                    s_trace.TraceEvent(TraceEventType.Error, 0, "Unknown Input Action type {0}", actionSettings);
                    SetAppliedActionType(InputActionType.Unknown);
                }
            }
        }

        protected override void ResetSelectedActionGpiProperties()
        {
            base.ResetSelectedActionGpiProperties();
            SelectedActionGpiMode = Enumerable.Repeat(Gpi.State.RisingEdge, MaxGpios).ToList();
        }

        private MidiMessage BuildMidiMessage()
        {
            int channel = SelectedActionMidiChannel.Value - 1;
            switch (SelectedActionMidiCommand)
            {
                case MidiMessage.Command.NoteOn:
                    return MidiMessage.BuildNoteOn(channel, SelectedActionMidiNoteNumber.Value, SelectedActionMidiNoteVelocity.Value);
                case MidiMessage.Command.NoteOff:
                    return MidiMessage.BuildNoteOff(channel, SelectedActionMidiNoteNumber.Value, 0);
                case MidiMessage.Command.ProgramChange:
                    return MidiMessage.BuildProgramChange(channel, (byte)(SelectedActionMidiProgramNumber.Value - 1));
                case MidiMessage.Command.ControlChange:
                    return MidiMessage.BuildControlChange(channel, SelectedActionMidiControlNumber.Value, SelectedActionMidiControlValue.Value);
                default:
                    s_trace.TraceEvent(TraceEventType.Error, 0, "unsupported MIDI command type {0}", SelectedActionMidiCommand);
                    return null;
            }
        }

        private void OnSelectedCueInputActions(object sender, ValueEventArgs e)
        {
            InputActionsListValueEventArgs message = e as InputActionsListValueEventArgs;
            if (message == null)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "Data not InputActionsListValueEventArgs");
                return;
            }

            lock (m_cueActionsLock)
            {
                m_selectedCueActions = message;
            }
            UpdateUI(() => SelectedCueId = message.CueUniqueId, false);
        }
    }
}
