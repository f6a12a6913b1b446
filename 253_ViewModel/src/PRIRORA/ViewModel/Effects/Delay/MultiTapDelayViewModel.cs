/*
 * Holds the controls for a multi-tap delay and binds each one to an assigner scope under a fixed
 * string key. The constructor builds one of two sets, chosen by the separate-left-and-right flag:
 * either left and right BPM and note-value controls, or a shared BPM and note value, seven
 * selectable real controls and four LED switches for the filter type. LoadInScope then branches on
 * the same flag, so it only touches the objects the constructor created. The controls of the set
 * that was not chosen stay null for the life of the object.
 */
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.CmdInterp;

namespace PRIRORA.ViewModel.Effects.Delay
{
    /// <summary>
    /// Each control is reachable through a public getter, but none of them is handed a scope until
    /// LoadInScope is called; construction alone does not load anything.
    /// </summary>
    public class MultiTapDelayViewModel : UIFramework.ViewModel, ILoadsWithinAssignerSpace
    {
        /// <summary>
        /// Set once by the constructor, which overwrites the initializer value false on every call.
        /// It decides which control set exists, and LoadInScope reads it again, so construction and
        /// loading always pick the same branch.
        /// </summary>
        private readonly bool _separateLeftAndRightControls = false;

        /// <summary>Number of delay paths.</summary>
        public int NumTaps = 0;

        /// <summary>
        /// These backing fields are written only through the private setters, and those setters are
        /// called only from the constructor, so after construction each reference is either its
        /// single instance or null.
        /// </summary>
        private BPMViewModel _BPM;
        private EnumValueAssignerControlViewModel _NoteValue;
        private SelectableRealAssignerControlData _Mix;
        private SelectableRealAssignerControlData _Gain;
        private SelectableRealAssignerControlData _Delay;
        private SelectableRealAssignerControlData _Feedback;
        private SelectableRealAssignerControlData _FilterFrequency;
        private SelectableRealAssignerControlData _ModRate;
        private SelectableRealAssignerControlData _ModDepth;
        private LedSwitchAssignerControlViewModel _FilterTypeOff;
        private LedSwitchAssignerControlViewModel _FilterTypeLowPass;
        private LedSwitchAssignerControlViewModel _FilterTypeHighPass;
        private LedSwitchAssignerControlViewModel _FilterTypeBandPass;
        private BPMViewModel _LeftBPM;
        private EnumValueAssignerControlViewModel _LeftNoteValue;
        private BPMViewModel _RightBPM;
        private EnumValueAssignerControlViewModel _RightNoteValue;
        
        /// <summary>Constructor</summary>
        public MultiTapDelayViewModel(int numTaps, bool separateLeftAndRightControls = false)
        {
            // Stored as given with no range check, so zero or a negative count is kept unchanged;
            // because this is a public field, code outside the class can also overwrite it later.
            NumTaps = numTaps;
            _separateLeftAndRightControls = separateLeftAndRightControls;

            if(_separateLeftAndRightControls)
            {
                // Split mode creates only the left and right tempo and note-value controls. Mix,
                // Gain, Delay, Feedback, FilterFrequency, ModRate, ModDepth and all four
                // filter-type switches stay null, so anything reading them in this mode gets null.
                LeftBPM = new BPMViewModel();
                LeftNoteValue = new EnumValueAssignerControlViewModel();
                RightBPM = new BPMViewModel();
                RightNoteValue = new EnumValueAssignerControlViewModel();
            }
            else
            {
                // Shared mode leaves LeftBPM, LeftNoteValue, RightBPM and RightNoteValue null and
                // creates every other control exactly once.
                BPM = new BPMViewModel();
                NoteValue = new EnumValueAssignerControlViewModel();
                
                Mix = new SelectableRealAssignerControlData();
                Gain = new SelectableRealAssignerControlData();
                Delay = new SelectableRealAssignerControlData();
                Feedback = new SelectableRealAssignerControlData();
                FilterFrequency = new SelectableRealAssignerControlData();
                ModRate = new SelectableRealAssignerControlData();
                ModDepth = new SelectableRealAssignerControlData();

                // The filter type is spread over four separate LED switches, one per type, and
                // each one is loaded under its own key rather than through a single enum control.
                FilterTypeOff = new LedSwitchAssignerControlViewModel();
                FilterTypeLowPass = new LedSwitchAssignerControlViewModel();
                FilterTypeHighPass = new LedSwitchAssignerControlViewModel();
                FilterTypeBandPass = new LedSwitchAssignerControlViewModel();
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

        public SelectableRealAssignerControlData Gain
        {
            get { return _Gain; }
            private set { _Gain = value; }
        }

        public SelectableRealAssignerControlData Delay
        {
            get { return _Delay; }
            private set { _Delay = value; }
        }

        public SelectableRealAssignerControlData Feedback
        {
            get { return _Feedback; }
            private set { _Feedback = value; }
        }

        public SelectableRealAssignerControlData FilterFrequency
        {
            get { return _FilterFrequency; }
            private set { _FilterFrequency = value; }
        }

        public SelectableRealAssignerControlData ModRate
        {
            get { return _ModRate; }
            private set { _ModRate = value; }
        }

        public SelectableRealAssignerControlData ModDepth
        {
            get { return _ModDepth; }
            private set { _ModDepth = value; }
        }

        public LedSwitchAssignerControlViewModel FilterTypeOff
        {
            get { return _FilterTypeOff; }
            private set { _FilterTypeOff = value; }
        }

        public LedSwitchAssignerControlViewModel FilterTypeLowPass
        {
            get { return _FilterTypeLowPass; }
            private set { _FilterTypeLowPass = value; }
        }

        public LedSwitchAssignerControlViewModel FilterTypeHighPass
        {
            get { return _FilterTypeHighPass; }
            private set { _FilterTypeHighPass = value; }
        }

        public LedSwitchAssignerControlViewModel FilterTypeBandPass
        {
            get { return _FilterTypeBandPass; }
            private set { _FilterTypeBandPass = value; }
        }

        public BPMViewModel LeftBPM
        {
            get { return _LeftBPM; }
            private set { _LeftBPM = value; }
        }

        public EnumValueAssignerControlViewModel LeftNoteValue
        {
            get { return _LeftNoteValue; }
            private set { _LeftNoteValue = value; }
        }

        public BPMViewModel RightBPM
        {
            get { return _RightBPM; }
            private set { _RightBPM = value; }
        }

        public EnumValueAssignerControlViewModel RightNoteValue
        {
            get { return _RightNoteValue; }
            private set { _RightNoteValue = value; }
        }

        /// <summary>
        /// Each call passes the scope and a key string equal to the property name. The flag check
        /// matters: calling a load method on a control of the set that was not built would
        /// dereference null and throw.
        /// </summary>
        public void LoadInScope(AssignerScope assignerScope)
        {
            if(_separateLeftAndRightControls)
            {
                // Tempo controls are bound with ConnectToServer. Note-value and LED controls use
                // the singular ConfigureAndLoadAssignerControl, and the selectable real controls
                // use the plural ConfigureAndLoadAssignerControls, so any new control must be
                // loaded with the method of its own type.
                LeftBPM.ConnectToServer(assignerScope, "LeftBPM");
                LeftNoteValue.ConfigureAndLoadAssignerControl(assignerScope, "LeftNoteValue");
                RightBPM.ConnectToServer(assignerScope, "RightBPM");
                RightNoteValue.ConfigureAndLoadAssignerControl(assignerScope, "RightNoteValue");
            }
            else
            {
                BPM.ConnectToServer(assignerScope, "BPM");
                NoteValue.ConfigureAndLoadAssignerControl(assignerScope, "NoteValue");

                // The keys are literal strings, so renaming a property leaves its key unchanged,
                // and a key that is changed here no longer matches the property name.
                Mix.ConfigureAndLoadAssignerControls(assignerScope, "Mix");
                Gain.ConfigureAndLoadAssignerControls(assignerScope, "Gain");
                Delay.ConfigureAndLoadAssignerControls(assignerScope, "Delay");
                Feedback.ConfigureAndLoadAssignerControls(assignerScope, "Feedback");
                FilterFrequency.ConfigureAndLoadAssignerControls(assignerScope, "FilterFrequency");
                ModRate.ConfigureAndLoadAssignerControls(assignerScope, "ModRate");
                ModDepth.ConfigureAndLoadAssignerControls(assignerScope, "ModDepth");

                FilterTypeOff.ConfigureAndLoadAssignerControl(assignerScope, "FilterTypeOff");
                FilterTypeLowPass.ConfigureAndLoadAssignerControl(assignerScope, "FilterTypeLowPass");
                FilterTypeHighPass.ConfigureAndLoadAssignerControl(assignerScope, "FilterTypeHighPass");
                FilterTypeBandPass.ConfigureAndLoadAssignerControl(assignerScope, "FilterTypeBandPass");
            }   
        }
    }
}
