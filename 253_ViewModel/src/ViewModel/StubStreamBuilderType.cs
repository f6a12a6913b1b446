/*
 * Hosts a RecorderViewModel labelled "Free Route" and keeps it in step with two assigner controls:
 * a rehearse mode LED switch and a recorder number. Requests from the recorder go out through the
 * IHostsRecorder methods to those controls. The controls' change events come back in to update the
 * recorder, so it shows what the controls report rather than what was requested. LoadInScope binds
 * both controls by name.
 */
using System.Collections.Generic;
using PRIRORA.ViewModel.IO;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;

namespace ViewModel
{
    internal class StubStreamBuilderType : ContainerViewModel, IHostsRecorder, ILoadsInAssignerScope
    {
        private NameViewModel name;

        private LedSwitchAssignerControlViewModel rehearseMode;
        private RealAsIntAssignerControlViewModel recorderNumber;
        private RecorderViewModel recorderViewModel;

        public StubStreamBuilderType(string controlName)
        {
            AddChildren(
                name = new NameViewModel(),
                Recorder = new RecorderViewModel(this, "Free Route"),
                rehearseMode = new LedSwitchAssignerControlViewModel(),
                recorderNumber = new RealAsIntAssignerControlViewModel());

            // Handlers are attached before the current values are pushed, so the recorder starts
            // from the controls' initial state and then follows later changes.
            recorderNumber.RealAsIntValueChanged += RecorderNumberRealAsIntValueChanged;
            Recorder.SetRecorderNum(recorderNumber.RealAsIntValue);
            rehearseMode.BoolLedStateChanged += RehearseModeBoolLedStateChanged;
            Recorder.SetRehearseState(rehearseMode.BoolLedState);
            name.Display(controlName);
        }


        public RecorderViewModel Recorder
        {
            get { return recorderViewModel; }
            private set { recorderViewModel = value; }
        }

        NameViewModel IHostsRecorder.Name
        {
            get { return name; }
        }

        void IHostsRecorder.RequestSetRehearseModeState(bool newState)
        {
            // Executes the LED's on-command when newState is true, and sends off otherwise.
            if (newState)
            {
                rehearseMode.ActualOnCommand.Execute(null);
            }
            else
            {
                rehearseMode.SendOff();
            }
        }

        /// <summary>
        /// The recorder's number changes only when this control later raises its change event.
        /// </summary>
        void IHostsRecorder.RequestSetRecorderNumber(int num)
        {
            recorderNumber.RequestSetValue(num);
        }

        private void RecorderNumberRealAsIntValueChanged(object sender, System.EventArgs eventArgs)
        {
            // The cast assumes only the recorder number control raises this event; any other
            // sender type gives null and a NullReferenceException.
            var numberControl = sender as RealAsIntAssignerControlViewModel;
            Recorder.SetRecorderNum(numberControl.RealAsIntValue);
        }

        private void RehearseModeBoolLedStateChanged(object sender, System.EventArgs eventArgs)
        {
            var longWrapper = sender as LedSwitchAssignerControlViewModel;
            // Later changes go to Recorder.Rehearse.Display, while the constructor set the initial
            // state through SetRehearseState.
            Recorder.Rehearse.Display(longWrapper.BoolLedState);
        }

        public void LoadInScope(AssignerScope assignerScope)
        {
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
                                                    {
                                                        {rehearseMode, "RehearseModeState"},
                                                        {recorderNumber, "RecorderNumber"}
                                                    });
        }

        public override string ToString()
        {
            // Once Dispose has cleared name, this falls back to the default type name.
            if (name == null)
            {
                return base.ToString();
            }
            return name + " Recorder host";
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                // Only the managed references are cleared; base.Dispose runs in finally, so it
                // happens even if clearing throws.
                if (disposing)
                {
                    name = null;
                    rehearseMode = null;
                    recorderNumber = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}
