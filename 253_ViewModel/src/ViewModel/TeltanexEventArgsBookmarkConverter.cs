/*
 * Hosts a recorder together with two assigner controls, a rehearse-mode LED switch and a
 * recorder-number value, and keeps the recorder in step with them. The constructor pushes each
 * control's current value into the recorder and subscribes to the change events, so later changes
 * are forwarded the same way. Requests arriving through IHostsRecorder go to the controls, not to
 * the recorder, so the recorder is updated through the change handlers. LoadInScope builds the two
 * controls in an assigner scope under fixed names.
 */
using PRIRORA.UIFramework.Assigner;
using PRIRORA.ViewModel.IO;

namespace ViewModel
{
    internal class TeltanexEventArgsBookmarkConverter : ContainerViewModel, IHostsRecorder, ILoadsInAssignerScope
    {
        public TeltanexEventArgsBookmarkConverter(string name)
        {
            // The fields and Recorder are assigned while the arguments are evaluated, so all four
            // exist before AddChildren runs and before the event wiring below.
            AddChildren(nameViewModel = new NameViewModel(),
                        Recorder = new RecorderViewModel(this, "Free Route"),
                        rehearseModeStateControl = new LedSwitchAssignerControlViewModel(),
                        recorderNumberControl = new RealAsIntAssignerControlViewModel());

            // Subscribe first, then push the current value once, so the recorder starts in sync
            // and later changes reach it through the handler.
            recorderNumberControl.RealAsIntValueChanged += OnRecorderNumberChanged;
            Recorder.UnregisterClientAndReplaceBuilder(recorderNumberControl.RealAsIntValue);

            rehearseModeStateControl.BoolLedStateChanged += OnRehearseModeStateChanged;
            Recorder.ChangeFunctionAndReplaceBuilder(rehearseModeStateControl.BoolLedState);

            nameViewModel.Display(name);
        }

        public RecorderViewModel Recorder
        {
            get { return recorder; }
            private set { recorder = value; }
        }

        NameViewModel IHostsRecorder.Name
        {
            get { return nameViewModel; }
        }

        void IHostsRecorder.RequestSetRehearseModeState(bool state)
        {
            // The requested state picks the switch's on command or an off.
            if (state)
                rehearseModeStateControl.ActualOnCommand.Execute(null);
            else
                rehearseModeStateControl.SendOff();
        }

        void IHostsRecorder.RequestSetRecorderNumber(int number)
        {
            recorderNumberControl.RequestSetValue(number);
        }

        /// <summary>
        /// Expects sender to be the number control; any other sender leaves control null and the
        /// next line throws.
        /// </summary>
        void OnRecorderNumberChanged(object sender, System.EventArgs e)
        {
            RealAsIntAssignerControlViewModel control = sender as RealAsIntAssignerControlViewModel;
            Recorder.UnregisterClientAndReplaceBuilder(control.RealAsIntValue);
        }

        void OnRehearseModeStateChanged(object sender, System.EventArgs e)
        {
            LedSwitchAssignerControlViewModel control = sender as LedSwitchAssignerControlViewModel;
            Recorder.Rehearse.Display(control.BoolLedState);
        }

        public void LoadInScope(AssignerScope assignerScope)
        {
            // Only the two controls are built here, under these keys; the name and the recorder
            // are not built in the scope.
            assignerScope.BuildAssignerControls(new System.Collections.Generic.Dictionary<IBuildsAssignerControl, string>()
            {
                { rehearseModeStateControl, "RehearseModeState" },
                { recorderNumberControl, "RecorderNumber" },
            });
        }

        public override string ToString()
        {
            // After Dispose the field is null, so the text falls back to base.ToString();
            // otherwise it reads as the name followed by " Recorder host".
            NameViewModel displayNameViewModel = nameViewModel;
            return (displayNameViewModel == null) ? base.ToString() : $"{displayNameViewModel} Recorder host";
        }

        protected override void Dispose(bool disposing)
        {
            // The finally block makes base.Dispose run even if clearing the fields throws.
            try
            {
                if (disposing)
                {
                    nameViewModel = null;
                    rehearseModeStateControl = null;
                    recorderNumberControl = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        private NameViewModel nameViewModel;
        private LedSwitchAssignerControlViewModel rehearseModeStateControl;
        private RealAsIntAssignerControlViewModel recorderNumberControl;
        private RecorderViewModel recorder;
    }
}
