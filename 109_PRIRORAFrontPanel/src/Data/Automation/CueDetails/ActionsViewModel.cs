/*
 * Base for editing one automation cue action, input or output depending on the type argument. The
 * constructor builds GPIO, MIDI and event child editors, each told whether the side is input. It
 * also wires the Selected LED so that turning it on pushes the selected cue and action into
 * routing. Subclasses supply the list view model, the current editor and routability, and set
 * CurrentActionType to switch between editors.
 */
namespace PRIRORA.FrontPanel.Data.Automation.CueDetails
{
    using PRIRORA.NetworkTypes;
    using PRIRORA.UIFramework;
    using PRIRORA.UIFramework.Assigner;
    using PRIRORA.ViewModel.CueAutomation;
    using PRIRORA.ViewModel.Events;
    using PRIRORA.ViewModel.Routing;
    using InputActionType = PRIRORA.IOActionManagement.InputActionManager.InputActionType;

    public abstract class ActionsViewModel<TActionType> : SelectablePanelViewModel where TActionType : struct
    {
        private TActionType m_currentActionType;

        protected ActionsViewModel(EventListDisplayViewModel eventListViewModel, SingleSubjectRoutingViewModel routing,
            ActionsListViewModel baseViewModel)
        {
            Routing = routing;

            Selected = new LedSwitchAssignerControlViewModel();
            Selected.BoolLedStateChanged += Selected_BoolLedStateChanged;

            AddChildren(GpIo = new IOActions.GpIoActionViewModel(baseViewModel, IsInput),
                Midi = new IOActions.MidiIoActionViewModel(baseViewModel, IsInput),
                Event = new IOActions.EventActionViewModel(baseViewModel, eventListViewModel, IsInput));
        }

        public LedSwitchAssignerControlViewModel Selected { get; private set; }
        public abstract ActionsListViewModel         BaseViewModel           { get; }
        public abstract IOActions.IoActionViewModel  CurrentActionViewModel  { get; }
        public abstract bool                         IsRoutable              { get; }

        public TActionType CurrentActionType
        {
            get { return m_currentActionType; }
            protected set
            {
                m_currentActionType = value;

                // CurrentActionViewModel and IsRoutable are abstract getters that subclasses can
                // base on the type, so bindings to them are told to re-read here too.
                OnPropertyChanged("CurrentActionType");
                OnPropertyChanged("CurrentActionViewModel");
                OnPropertyChanged("IsRoutable");
            }
        }

        protected IOActions.GpIoActionViewModel  GpIo  { get; set; }
        protected IOActions.MidiIoActionViewModel Midi { get; set; }
        protected IOActions.EventActionViewModel  Event { get; set; }

        public SingleSubjectRoutingViewModel Routing { get; private set; }

        private bool IsInput
        {
            // True only when the type argument is the input action enum; any other struct type
            // gives false.
            get { return typeof (TActionType) == typeof (InputActionType); }
        }

        protected void UpdateRouting()
        {
            // While the LED is off, routing is left as it was, so switching it off does not clear
            // routing properties set earlier.
            if (Selected.BoolLedState)
            {
                Routing.SetRoutingProperties(AssignerRegularity.PerAutomationCue, BaseViewModel.SelectedCueId, BaseViewModel.SelectedActionIndex);
            }
        }

        private void Selected_BoolLedStateChanged(object sender, System.EventArgs e)
        {
            UpdateRouting();
        }

        public virtual void ApplySettings()
        {
            // The current editor, if there is one, is notified before and after the list applies
            // its settings; with a null editor both hooks are skipped but the apply still runs.
            if (CurrentActionViewModel != null) CurrentActionViewModel.ActionWillBeApplied();

            BaseViewModel.ApplyCurrentSettings();

            if (CurrentActionViewModel != null) CurrentActionViewModel.ActionWasApplied();
        }
    }
}
