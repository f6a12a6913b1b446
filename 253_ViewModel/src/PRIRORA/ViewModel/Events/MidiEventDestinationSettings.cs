/*
 * Holds the editable settings of a MIDI event destination module: a command, an all-channels flag
 * and per-field property view models for channel, note, velocity, program and controller.
 * UpdateFromEventArgs shows an incoming message's fields while a flag blocks outgoing commits. It
 * then compares the shown values against the message and recommits the current values if they
 * differ. Outgoing changes all pass through HandleAndAddCommand, which builds a MidiMessage and
 * hands it to the settings committer. Channel and program are shown one-based and converted back
 * to zero-based when sent.
 */
using System.Collections.Generic;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.NetworkTypes.MidiLib;
using PRIRORA.NetworkTypes.EventManagement.Display;
using PRIRORA.ViewModel.CueAutomation;
using PRIRORA.ViewModel.Routing;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Routing.Remote;
using PRIRORA.Routing.ViewModels;
using PRIRORA.Routing.Remote.Querying;

namespace PRIRORA.ViewModel.Events {
    public class MidiEventDestinationSettings : EventDestinationSettings, IMidiEventModuleSettings, IRoutableEventModuleSettings {

        #region Private Fields
        private SingleSubjectRoutingViewModel m_Routing;
        /// <summary>
        /// Becomes true after the first Routing assignment, even a null one, so
        /// AllowableForInputSection blocks input subscription on every later assignment.
        /// </summary>
        private bool m_Routing_Set;
        private RoutedDomainsQueryViewModel m_RoutedDomainsQuery;

        private MidiChannelPropertyViewModel m_Channel;
        private MidiProgramNumberPropertyViewModel m_ProgramNumber;
        private MidiControlNumberPropertyViewModel m_ControlNumber;
        private MidiControlValuePropertyViewModel m_ControlValue;

        private MidiNoteVelocityPropertyViewModel m_NoteVelocity;
        private MidiNoteOctavePropertyViewModel m_NoteOctave;
        private MidiNoteNumberPropertyViewModel m_NoteNumber;
        private MidiNoteNamePropertyViewModel m_NoteName;

        private MidiMessage.Command m_Command;
        private bool m_AllChannels;

        /// <summary>
        /// True only while UpdateFromEventArgs writes message values into the properties;
        /// HandleAndAddCommand returns early while it is set, so those writes are not committed
        /// back as user edits.
        /// </summary>
        private bool m_DisplayingNewMessage = false;
        #endregion

        #region Constructor & Initialization
        public MidiEventDestinationSettings() {
            Channel = new MidiChannelPropertyViewModel();

            ProgramNumber = new MidiProgramNumberPropertyViewModel();

            ControlNumber = new MidiControlNumberPropertyViewModel();
            ControlValue = new MidiControlValuePropertyViewModel();

            NoteVelocity = new MidiNoteVelocityPropertyViewModel();
            NoteNumber = new MidiNoteNumberPropertyViewModel();
            // NoteOctave and NoteName are built from NoteNumber (and NoteOctave), so these three
            // must be created in this order.
            NoteOctave = new MidiNoteOctavePropertyViewModel( NoteNumber );
            NoteName = new MidiNoteNamePropertyViewModel( NoteNumber, NoteOctave );

            // Runs last because it calls Reset on the property view models created above.
            InitializeSettings();
        }
        #endregion

        #region Public Properties
        #region IRoutableEventModuleSettings Members

        public SingleSubjectRoutingViewModel Routing {
            get => m_Routing;
            set {
                // The field is assigned before SubscribeForInput, which reads it through the
                // Routing property.
                m_Routing = value;

                if ( m_Routing != null ) {
                    // Subscribes only for creation types other than Macro and InOut, and only on
                    // the first assignment; routing properties below are set on every non-null
                    // assignment.
                    if ( AllowableForInputSection() ) {
                        SubscribeForInput();
                    }
                    m_Routing?.SetRoutingProperties( AssignerRegularity.EventManagerModuleMaster, EventRoutingId, ModuleRoutingId );
                }

                // Set even when value is null.
                m_Routing_Set = true;
            }
        }

        /// <summary>
        /// Stops the query on the previous view model before replacing it and then starts the new
        /// one; assigning null just stops the old query.
        /// </summary>
        public RoutedDomainsQueryViewModel RoutedDomainsQueryViewModel {
            get => m_RoutedDomainsQuery;
            set {
                ( ( IRoutableEventModuleSettings ) this ).StopQuery();
                m_RoutedDomainsQuery = value;
                ( ( IRoutableEventModuleSettings ) this ).StartQuery();
            }
        }
        void IRoutableEventModuleSettings.StartQuery() {
            // Queries with a single destination subject for this event and module at the default
            // routing point, restricted to the same domain.
            m_RoutedDomainsQuery?.Run( new SubjectCollection( new List<Subject> {
				new RoutingSubject( AssignerRegularity.EventManagerModuleMaster, EventRoutingId, ModuleRoutingId, new IoRoutingPoint {
                    IoStyle = IoStyle.Destination,
                    RoutingPoint = RoutingPoint.Default
                } )
            }, IoStyle.Destination, SubjectStyle.SameDomain ) );
        }

        void IRoutableEventModuleSettings.StopQuery() {
            m_RoutedDomainsQuery?.Stop();
        }
        #endregion
        #region IMidiEventModuleSettings Members
        public MidiChannelPropertyViewModel Channel {
            get => m_Channel;
            private set => m_Channel = value;
        }

        public MidiProgramNumberPropertyViewModel ProgramNumber {
            get => m_ProgramNumber;
            private set => m_ProgramNumber = value;
        }

        public MidiControlNumberPropertyViewModel ControlNumber {
            get => m_ControlNumber;
            private set => m_ControlNumber = value;
        }

        public MidiControlValuePropertyViewModel ControlValue {
            get => m_ControlValue;
            private set => m_ControlValue = value;
        }

        public MidiNoteVelocityPropertyViewModel NoteVelocity {
            get => m_NoteVelocity;
            private set => m_NoteVelocity = value;
        }

        public MidiNoteOctavePropertyViewModel NoteOctave {
            get => m_NoteOctave;
            private set => m_NoteOctave = value;
        }

        public MidiNoteNumberPropertyViewModel NoteNumber {
            get => m_NoteNumber;
            private set => m_NoteNumber = value;
        }

        public MidiNoteNamePropertyViewModel NoteName {
            get => m_NoteName;
            private set => m_NoteName = value;
        }
        #endregion
        #endregion

        #region Private Methods
        private bool AllowableForInputSection() {
            // Example: a Macro module, or any module whose Routing was already assigned once,
            // returns false.
            return ( ( ( CreationType != ModuleCreationType.Macro ) && ( CreationType != ModuleCreationType.InOut ) ) && ( !m_Routing_Set ) );
        }
        #endregion

        #region Public Properties
        public MidiMessage.Command Command {
            get => m_Command;
            set {
                // Raises a change notification only when the value actually changes; the same rule
                // applies to AllChannels below.
                if ( value != m_Command ) {
                    m_Command = value;
                    OnPropertyChanged( "Command" );
                }
            }
        }

        public bool AllChannels {
            get => m_AllChannels;
            set {
                if ( value != m_AllChannels ) {
                    m_AllChannels = value;
                    OnPropertyChanged( "AllChannels" );
                }
            }
        }
        #endregion
        #region Private Methods
        /// <summary>
        /// Defaults are all channels and NoteOn; only channel, note number, velocity and program
        /// are reset, so controller number, controller value and the octave and name view models
        /// keep their values.
        /// </summary>
        private void InitializeSettings() {
            AllChannels = true;
            Command = MidiMessage.Command.NoteOn;
            Channel.Reset();
            NoteNumber.Reset();
            NoteVelocity.Reset();
            ProgramNumber.Reset();
        }

        private void SubscribeForInput() {
            // Does nothing when there is no routing view model or it has no router.
            if ( Routing?.Router == null ) {
                return;
            }

            Routing.Router.SetSubjects( new SubjectCollection( new RoutingSubject( AssignerRegularity.EventManagerModuleMaster, EventRoutingId, ModuleRoutingId, new IoRoutingPoint {
                IoStyle = IoStyle.Destination,
                RoutingPoint = RoutingPoint.Default
            } ), IoStyle.Destination ) );

            // Routes are made after the subjects are set, so they apply to this module's
            // destination subject.
            Routing.Router.MakeRoutesToMostRecentAddresses();
        }

        public override bool IsCompatibleWithEventArgs( EventModuleSettingsValueEventArgs eventArgs ) {
            // Compatibility is decided by the argument type alone.
            if ( eventArgs is MidiEventDestinationSettingsValueEventArgs ) {
                return true;
            }
            return false;
        }
        #endregion
        #region Public Methods
        public override void UpdateFromEventArgs( EventModuleSettingsValueEventArgs eventArgs ) {
            // The base update runs first, before any MIDI fields are applied.
            base.UpdateFromEventArgs( eventArgs );

            // A null message or a different argument type resets to defaults instead of displaying
            // anything.
            if ( eventArgs is MidiEventDestinationSettingsValueEventArgs midiEventArgs && ( midiEventArgs.Message != null ) ) {
                m_DisplayingNewMessage = true;

                try {
                    Command = midiEventArgs.Message.GetCommand();
                    // The message channel is zero-based and is shown one-based: channel 0 displays
                    // as 1.
                    Channel.Display( ( byte ) ( midiEventArgs.Message.Channel + 1 ) );

                    // Only the fields relevant to the command are displayed; the others keep their
                    // previous values, and commands other than these four update nothing beyond
                    // command and channel.
                    switch ( Command ) {
                        case MidiMessage.Command.NoteOff:
                            NoteNumber.Display( midiEventArgs.Message.GetNote() );
                            break;

                        case MidiMessage.Command.NoteOn:
                            NoteNumber.Display( midiEventArgs.Message.GetNote() );
                            NoteVelocity.Display( midiEventArgs.Message.GetVelocity() );
                            break;

                        case MidiMessage.Command.ProgramChange:
                            // Program is shown one-based: program 0 displays as 1.
                            ProgramNumber.Display( ( byte ) ( midiEventArgs.Message.GetProgram() + 1 ) );
                            break;

                        case MidiMessage.Command.ControlChange:
                            ControlNumber.Display( midiEventArgs.Message.GetControllerNumber() );
                            ControlValue.Display( midiEventArgs.Message.GetControllerValue() );
                            break;
                    }

                    AllChannels = midiEventArgs.SendToAllChannels;
                }
                finally {
                    // The flag is cleared before the comparison below, so a resend from
                    // OnEventModuleSettingsUpdated is not suppressed; the finally block also runs
                    // if displaying throws.
                    m_DisplayingNewMessage = false;
                    OnEventModuleSettingsUpdated( midiEventArgs );
                }
            }
            else {
                InitializeSettings();
            }
        }

        private void HandleAndAddCommand( MidiMessage.Command command, int channel, byte note, byte velocity, byte program, byte controlNumber, byte controlValue, bool allChannels, bool enabled ) {
            if ( m_DisplayingNewMessage ) {
                return;
            }
            // Builds one message from all current values; the command decides which of them it
            // carries.
            MidiMessage midiMessage = MidiMessage.BuildCommonMessage( command, channel, note, velocity, program, controlNumber, controlValue );
            MidiEventDestinationSettingsValueEventArgs e = new MidiEventDestinationSettingsValueEventArgs( EventRoutingId, ModuleRoutingId, enabled, State, midiMessage, allChannels, CreationType );

            // Without a committer the built settings are discarded.
            if ( m_settingsCommitter != null ) {
                m_settingsCommitter.CommitEventModuleSettings( e );
            }
        }

        public void SendNewSettingsFromNewCommand( MidiMessage.Command command ) {
            // Converts back to zero-based values: Channel 1 is sent as 0 and Program 1 as 0. The
            // given command is sent, but the Command property is not changed here.
            HandleAndAddCommand( command, Channel.Value - 1, NoteNumber.Value, NoteVelocity.Value, ( byte ) ( ProgramNumber.Value - 1 ), ControlNumber.Value, ControlValue.Value, AllChannels, IsEnabled );
        }

        public void SendNewSettingsFromTogglingAllChannels() {
            // Sends the negated flag, so the committed value is the toggled one while AllChannels
            // still holds the old value.
            HandleAndAddCommand( Command, Channel.Value - 1, NoteNumber.Value, NoteVelocity.Value, ( byte ) ( ProgramNumber.Value - 1 ), ControlNumber.Value, ControlValue.Value, !AllChannels, IsEnabled );
        }

        private void SendNewSettings() {
            // Sends every current value unchanged, with the present enabled state.
            HandleAndAddCommand( Command, Channel.Value - 1, NoteNumber.Value, NoteVelocity.Value, ( byte ) ( ProgramNumber.Value - 1 ), ControlNumber.Value, ControlValue.Value, AllChannels, IsEnabled );
        }

        public void SendNewSettingsAfterIncDecChange() {
            // Public entry that commits the current values unchanged.
            SendNewSettings();
        }

        private void OnEventModuleSettingsUpdated( MidiEventDestinationSettingsValueEventArgs eventArgs ) {
            // Any mismatch between current values and the message triggers a recommit. Example:
            // the message carries channel 3, shown as 4; Channel.Value 4 minus 1 is 3, so the
            // channel check finds no difference.
            bool differenceExists = !( Command == eventArgs.Message.GetCommand() );
            differenceExists |= !( ( Channel.Value - 1 ) == ( eventArgs.Message.Channel ) );

            // Fields are compared only for the current command, matching the fields that
            // UpdateFromEventArgs displays.
            switch ( Command ) {
                case MidiMessage.Command.NoteOn:
                    differenceExists |= !( NoteNumber.Value == eventArgs.Message.GetNote() );
                    differenceExists |= !( NoteVelocity.Value == eventArgs.Message.GetVelocity() );
                    break;

                case MidiMessage.Command.NoteOff:
                    differenceExists |= !( NoteNumber.Value == eventArgs.Message.GetNote() );
                    break;

                case MidiMessage.Command.ProgramChange:
                    // Program is compared zero-based, mirroring the one-based display.
                    differenceExists |= !( ( ProgramNumber.Value - 1 ) == eventArgs.Message.GetProgram() );
                    break;

                case MidiMessage.Command.ControlChange:
                    differenceExists |= !( ControlNumber.Value == eventArgs.Message.GetControllerNumber() );
                    differenceExists |= !( ControlValue.Value == eventArgs.Message.GetControllerValue() );
                    break;
            }
            // The all-channels flag is compared for every command.
            differenceExists |= !( AllChannels == eventArgs.SendToAllChannels );

            if ( differenceExists ) {
                SendNewSettings();
            }
        }

        public override void SendNewSettingsAfterDisabledChanged( bool eventModuleDisabled ) {
            // The enabled value sent is the inverse of the disabled argument; all other fields are
            // the current values.
            HandleAndAddCommand( Command, Channel.Value - 1, NoteNumber.Value, NoteVelocity.Value, ( byte ) ( ProgramNumber.Value - 1 ), ControlNumber.Value, ControlValue.Value, AllChannels, !eventModuleDisabled );
        }
        #endregion
    }
}
