/*
 * Holds the controls for a tape-echo delay and binds them to an assigner scope under keys equal to
 * their property names. BPM and note value are always created and loaded. The eight selectable
 * real controls (mix, time, repeats, wow and flutter, drive, bass, treble and output gain) exist
 * only when the constructor's flag is true. LoadInScope repeats that flag check, so a view model
 * built with false loads just the tempo and note-value pair, and the other properties read as
 * null.
 */
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.CmdInterp;

namespace PRIRORA.ViewModel.Effects.Delay
{
    public class TapeEchoDelayViewModel : UIFramework.ViewModel, ILoadsWithinAssignerSpace
    {
        /// <summary>
        /// Set once by the constructor from its argument, which defaults to true, and read again by
        /// LoadInScope to keep loading in step with construction.
        /// </summary>
        private readonly bool _buildSelectableControls = true;
        private BPMViewModel _BPM;
        private EnumValueAssignerControlViewModel _NoteValue;
        private SelectableRealAssignerControlData _Mix;
        private SelectableRealAssignerControlData _Time;
        private SelectableRealAssignerControlData _Repeats;
        private SelectableRealAssignerControlData _WowAndFlutter;
        private SelectableRealAssignerControlData _Drive;
        private SelectableRealAssignerControlData _Bass;
        private SelectableRealAssignerControlData _Treble;
        private SelectableRealAssignerControlData _OutputGain;

        public TapeEchoDelayViewModel(bool buildSelectableControls = true)
        {
            _buildSelectableControls = buildSelectableControls;
            
            // Built unconditionally, so these two properties are non-null for every instance.
            BPM = new BPMViewModel();
            NoteValue = new EnumValueAssignerControlViewModel();

            // When the flag is false, none of the eight selectable controls is created, and
            // because their setters are private and used only here, they remain null.
            if (_buildSelectableControls)
            {
                Mix = new SelectableRealAssignerControlData();
                Time = new SelectableRealAssignerControlData();
                Repeats = new SelectableRealAssignerControlData();
                WowAndFlutter = new SelectableRealAssignerControlData();
                Drive = new SelectableRealAssignerControlData();
                Bass = new SelectableRealAssignerControlData();
                Treble = new SelectableRealAssignerControlData();
                OutputGain = new SelectableRealAssignerControlData();
            }
        }

        public BPMViewModel BPM
        {
            get { return _BPM; }
            private set { _BPM = value; }
        }

        public EnumValueAssignerControlViewModel NoteValue
        {
            get { return _NoteValue; }
            private set { _NoteValue = value; }
        }

        public SelectableRealAssignerControlData Mix
        {
            get { return _Mix; }
            private set { _Mix = value; }
        }

        public SelectableRealAssignerControlData Time
        {
            get { return _Time; }
            private set { _Time = value; }
        }

        public SelectableRealAssignerControlData Repeats
        {
            get { return _Repeats; }
            private set { _Repeats = value; }
        }

        public SelectableRealAssignerControlData WowAndFlutter
        {
            get { return _WowAndFlutter; }
            private set { _WowAndFlutter = value; }
        }

        public SelectableRealAssignerControlData Drive
        {
            get { return _Drive; }
            private set { _Drive = value; }
        }

        public SelectableRealAssignerControlData Bass
        {
            get { return _Bass; }
            private set { _Bass = value; }
        }

        public SelectableRealAssignerControlData Treble
        {
            get { return _Treble; }
            private set { _Treble = value; }
        }

        public SelectableRealAssignerControlData OutputGain
        {
            get { return _OutputGain; }
            private set { _OutputGain = value; }
        }
        

        public void LoadInScope(AssignerScope assignerScope)
        {
            // Binding uses ConnectToServer for the tempo control and
            // ConfigureAndLoadAssignerControl for the note value; the selectable controls below
            // use the plural ConfigureAndLoadAssignerControls instead.
            BPM.ConnectToServer(assignerScope, "BPM");
            NoteValue.ConfigureAndLoadAssignerControl(assignerScope, "NoteValue");

            if (_buildSelectableControls)
            {
                // Runs only when the controls were built, which avoids calling a method on null.
                // Every key must be edited by hand if a property is renamed, because the keys are
                // literal strings.
                Mix.ConfigureAndLoadAssignerControls(assignerScope, "Mix");
                Time.ConfigureAndLoadAssignerControls(assignerScope, "Time");
                Repeats.ConfigureAndLoadAssignerControls(assignerScope, "Repeats");
                WowAndFlutter.ConfigureAndLoadAssignerControls(assignerScope, "WowAndFlutter");
                Drive.ConfigureAndLoadAssignerControls(assignerScope, "Drive");
                Bass.ConfigureAndLoadAssignerControls(assignerScope, "Bass");
                Treble.ConfigureAndLoadAssignerControls(assignerScope, "Treble");
                OutputGain.ConfigureAndLoadAssignerControls(assignerScope, "OutputGain");
            }   
        }
    }
}
