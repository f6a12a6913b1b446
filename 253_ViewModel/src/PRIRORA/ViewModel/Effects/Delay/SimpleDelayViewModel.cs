/*
 * Holds the controls for a simple delay and binds them to an assigner scope by string key. BPM and
 * note value are always created and loaded. The seven selectable real controls (mix, delay time,
 * feedback, low pass, high pass, modulation rate and modulation depth) are created only when the
 * constructor's flag is true. LoadInScope checks the same flag, so when it is false those seven
 * properties stay null and are never loaded.
 */
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.CmdInterp;

namespace PRIRORA.ViewModel.Effects.Delay
{
    public class SimpleDelayViewModel : UIFramework.ViewModel, ILoadsWithinAssignerSpace
    {
        /// <summary>
        /// Set once by the constructor; the initializer value true is overwritten by the argument,
        /// which itself defaults to true.
        /// </summary>
        private readonly bool _buildSelectableControls = true;

        private BPMViewModel _BPM;
        private EnumValueAssignerControlViewModel _NoteValue;
        private SelectableRealAssignerControlData _Mix;
        private SelectableRealAssignerControlData _DelayTime;
        private SelectableRealAssignerControlData _Feedback;
        private SelectableRealAssignerControlData _LowPass;
        private SelectableRealAssignerControlData _HighPass;
        private SelectableRealAssignerControlData _ModRate;
        private SelectableRealAssignerControlData _ModDepth;

        /// <summary>
        /// With no argument, all nine controls are built; passing false builds only the tempo and
        /// note-value pair.
        /// </summary>
        public SimpleDelayViewModel(bool buildSelectableControls = true)
        {
            _buildSelectableControls = buildSelectableControls;
            
            // Created outside the flag check, so BPM and NoteValue are never null, whichever flag
            // value is passed.
            BPM = new BPMViewModel();
            NoteValue = new EnumValueAssignerControlViewModel();
            
            // When false, Mix, DelayTime, Feedback, LowPass, HighPass, ModRate and ModDepth stay
            // null; the private setters are used only here, so they cannot be filled in later.
            if (_buildSelectableControls)
            {
                Mix = new SelectableRealAssignerControlData();

                DelayTime = new SelectableRealAssignerControlData();

                Feedback = new SelectableRealAssignerControlData();

                LowPass = new SelectableRealAssignerControlData();

                HighPass = new SelectableRealAssignerControlData();

                ModRate = new SelectableRealAssignerControlData();

                ModDepth = new SelectableRealAssignerControlData();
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

        public SelectableRealAssignerControlData DelayTime
        {
            get { return _DelayTime; }
            private set { _DelayTime = value; }
        }

        public SelectableRealAssignerControlData Feedback
        {
            get { return _Feedback; }
            private set { _Feedback = value; }
        }

        public SelectableRealAssignerControlData LowPass
        {
            get { return _LowPass; }
            private set { _LowPass = value; }
        }

        public SelectableRealAssignerControlData HighPass
        {
            get { return _HighPass; }
            private set { _HighPass = value; }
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

        public void LoadInScope(AssignerScope assignerScope)
        {
            // The tempo control uses ConnectToServer, while the note value uses
            // ConfigureAndLoadAssignerControl; both run on every call, regardless of the flag.
            BPM.ConnectToServer(assignerScope, "BPM");
            NoteValue.ConfigureAndLoadAssignerControl(assignerScope, "NoteValue");

            if (_buildSelectableControls)
            {
                // Guarded by the same flag as in the constructor, so the load calls never reach
                // the null controls. Each key is a literal copy of the property name.
                Mix.ConfigureAndLoadAssignerControls(assignerScope, "Mix");
                DelayTime.ConfigureAndLoadAssignerControls(assignerScope, "DelayTime");
                Feedback.ConfigureAndLoadAssignerControls(assignerScope, "Feedback");
                LowPass.ConfigureAndLoadAssignerControls(assignerScope, "LowPass");
                HighPass.ConfigureAndLoadAssignerControls(assignerScope, "HighPass");
                ModRate.ConfigureAndLoadAssignerControls(assignerScope, "ModRate");
                ModDepth.ConfigureAndLoadAssignerControls(assignerScope, "ModDepth");
            }   
        }
    }
}
