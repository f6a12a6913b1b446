namespace PRIRORA.ViewModel.CueAutomation
{
    using System.Collections.Generic;
    using System.Linq;
    using PRIRORA.NetworkTypes.GpioLib;
    using PRIRORA.NetworkTypes.MidiLib;

    /// <summary>
    /// The actions of the selected cue in one direction (input or output): which cue and which of
    /// its action slots is selected, and the settings of that slot as the panel edits them before
    /// they are applied.
    /// </summary>
    public abstract class ActionsListViewModel : UIFramework.ViewModel
    {
        private int m_selectedCueId;
        private int m_selectedActionIndex;
        private bool m_selectedActionArmed;
        private bool m_selectedActionOneShot;
        private bool m_selectedActionAllMidiChannels;
        private MidiMessage.Command m_selectedActionMidiCommand;
        private List<bool> m_selectedActionGpiInOut;
        private List<bool> m_selectedActionGpiValid;
        private List<Gpio.State> m_selectedActionGpiLiveState;
        private int m_selectedActionEventUniqueId;
        private int m_selectedActionEventModuleUniqueId;

        protected ActionsListViewModel(int maxGpios)
        {
            MaxGpios = maxGpios;
            SelectedActionMidiChannel = new MidiRangePropertyViewModel(1, 16);
            SelectedActionMidiNoteNumber = new MidiControlValuePropertyViewModel();
            SelectedActionMidiNoteVelocity = new MidiControlValuePropertyViewModel();
            SelectedActionMidiProgramNumber = new MidiRangePropertyViewModel(1, 128);
            SelectedActionMidiControlNumber = new MidiControlNumberPropertyViewModel();
            SelectedActionMidiControlValue = new MidiControlValuePropertyViewModel();
            m_selectedActionGpiInOut = Enumerable.Repeat(false, maxGpios).ToList();
            m_selectedActionGpiValid = Enumerable.Repeat(false, maxGpios).ToList();
            m_selectedActionGpiLiveState = Enumerable.Repeat(Gpio.State.Unknown, maxGpios).ToList();
        }

        public int MaxGpios { get; private set; }

        /// <summary>
        /// The cue whose actions are listed; setting it (again, when its actions arrive) refreshes
        /// the selected action's settings.
        /// </summary>
        public int SelectedCueId
        {
            get { return m_selectedCueId; }
            set
            {
                m_selectedCueId = value;
                OnPropertyChanged("SelectedCueId");
                RefreshSelectedActionProperties();
            }
        }

        /// <summary>
        /// The selected action slot, counted from 1; 0 selects none.
        /// </summary>
        public int SelectedActionIndex
        {
            get { return m_selectedActionIndex; }
            set
            {
                if (m_selectedActionIndex != value)
                {
                    m_selectedActionIndex = value;
                    OnPropertyChanged("SelectedActionIndex");
                    RefreshSelectedActionProperties();
                }
            }
        }

        public bool SelectedActionArmed
        {
            get { return m_selectedActionArmed; }
            set { m_selectedActionArmed = value; OnPropertyChanged("SelectedActionArmed"); }
        }

        public bool SelectedActionOneShot
        {
            get { return m_selectedActionOneShot; }
            set { m_selectedActionOneShot = value; OnPropertyChanged("SelectedActionOneShot"); }
        }

        public bool SelectedActionAllMidiChannels
        {
            get { return m_selectedActionAllMidiChannels; }
            set { m_selectedActionAllMidiChannels = value; OnPropertyChanged("SelectedActionAllMidiChannels"); }
        }

        public MidiMessage.Command SelectedActionMidiCommand
        {
            get { return m_selectedActionMidiCommand; }
            set { m_selectedActionMidiCommand = value; OnPropertyChanged("SelectedActionMidiCommand"); }
        }

        public IncDecPropertyViewModel<byte> SelectedActionMidiChannel { get; private set; }
        public IncDecPropertyViewModel<byte> SelectedActionMidiNoteNumber { get; private set; }
        public IncDecPropertyViewModel<byte> SelectedActionMidiNoteVelocity { get; private set; }
        public IncDecPropertyViewModel<byte> SelectedActionMidiProgramNumber { get; private set; }
        public IncDecPropertyViewModel<byte> SelectedActionMidiControlNumber { get; private set; }
        public IncDecPropertyViewModel<byte> SelectedActionMidiControlValue { get; private set; }

        /// <summary>
        /// Per GPIO (index = number - 1), whether the selected action uses it.
        /// </summary>
        public List<bool> SelectedActionGpiInOut
        {
            get { return m_selectedActionGpiInOut; }
            set { m_selectedActionGpiInOut = value; OnPropertyChanged("SelectedActionGpiInOut"); }
        }

        /// <summary>
        /// Per GPIO, whether the selected action's routed port reports it (live state known).
        /// </summary>
        public List<bool> SelectedActionGpiValid
        {
            get { return m_selectedActionGpiValid; }
            private set { m_selectedActionGpiValid = value; OnPropertyChanged("SelectedActionGpiValid"); }
        }

        public List<Gpio.State> SelectedActionGpiLiveState
        {
            get { return m_selectedActionGpiLiveState; }
            private set { m_selectedActionGpiLiveState = value; OnPropertyChanged("SelectedActionGpiLiveState"); }
        }

        public int SelectedActionEventUniqueId
        {
            get { return m_selectedActionEventUniqueId; }
            set { m_selectedActionEventUniqueId = value; OnPropertyChanged("SelectedActionEventUniqueId"); }
        }

        public int SelectedActionEventModuleUniqueId
        {
            get { return m_selectedActionEventModuleUniqueId; }
            set { m_selectedActionEventModuleUniqueId = value; OnPropertyChanged("SelectedActionEventModuleUniqueId"); }
        }

        public abstract bool SelectedActionIsConfigured { get; }

        /// <summary>
        /// Sends the edited settings of the selected action to the selected cue.
        /// </summary>
        public abstract void ApplyCurrentSettings();

        /// <summary>
        /// Sends the selected action again with the given armed and one-shot flags.
        /// </summary>
        public abstract void ArmOneShot(bool arm, bool oneShot);

        /// <summary>
        /// Reads the selected action's stored settings into the edited ones.
        /// </summary>
        protected abstract void RefreshSelectedActionProperties();

        protected virtual void RefreshSelectedActionGpiLiveState()
        {
            ResetSelectedActionGpiLiveState();
        }

        protected void SetSelectedActionGpiLiveState(GpioCollection gpios)
        {
            List<int> numbers = gpios.Numbers.ToList();
            SelectedActionGpiValid = Enumerable.Range(1, MaxGpios).Select(n => numbers.Contains(n)).ToList();
            SelectedActionGpiLiveState = Enumerable.Range(1, MaxGpios)
                .Select(n => numbers.Contains(n) ? gpios.GetGpioState(n) : Gpio.State.Unknown).ToList();
        }

        protected void ResetSelectedActionGpiLiveState()
        {
            SelectedActionGpiValid = Enumerable.Repeat(false, MaxGpios).ToList();
            SelectedActionGpiLiveState = Enumerable.Repeat(Gpio.State.Unknown, MaxGpios).ToList();
        }

        protected void ResetSelectedActionProperties()
        {
            SelectedActionArmed = false;
            SelectedActionOneShot = false;
            ResetSelectedActionMidiProperties();
            ResetSelectedActionGpiProperties();
            SelectedActionEventUniqueId = -1;
            SelectedActionEventModuleUniqueId = -1;
        }

        protected void ResetSelectedActionMidiProperties()
        {
            SelectedActionAllMidiChannels = false;
            SelectedActionMidiCommand = MidiMessage.Command.NoteOn;
            SelectedActionMidiChannel.Display(1);
            SelectedActionMidiNoteNumber.Display(0);
            SelectedActionMidiNoteVelocity.Display(0);
            SelectedActionMidiProgramNumber.Display(1);
            SelectedActionMidiControlNumber.Display(0);
            SelectedActionMidiControlValue.Display(0);
        }

        protected virtual void ResetSelectedActionGpiProperties()
        {
            SelectedActionGpiInOut = Enumerable.Repeat(false, MaxGpios).ToList();
        }
    }
}
