/*
 * Builds a container view model that holds a name, a recorder and two assigner controls: a LED
 * switch for rehearse mode and an integer recorder number. The constructor subscribes to both
 * controls' change events, so each later change is pushed into the recorder, and it also pushes
 * the current values once. Requests that come in through IHostsRecorder are routed the other way,
 * to the controls. LoadInScope registers the two controls with an assigner scope under fixed keys,
 * and Dispose clears the fields before base disposal.
 */
using System;
using System.Collections.Generic;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.ViewModel.IO;

namespace ViewModel
{
    internal class AssistantStreamActivityService : ContainerViewModel, IHostsRecorder, ILoadsInAssignerScope
    {
        private PRIRORA.ViewModel.IO.NameViewModel nameViewModel;
        private PRIRORA.UIFramework.Assigner.LedSwitchAssignerControlViewModel rehearseModeState;
        private PRIRORA.UIFramework.Assigner.RealAsIntAssignerControlViewModel recorderNumber;
        private RecorderViewModel recorder;
        public AssistantStreamActivityService(string name) 
		{
			// Each field and Recorder is assigned inside the array initializer, so all four exist
			// before AddChildren receives them and before the event wiring below reads them.
			AddChildren(new PRIRORA.UIFramework.ViewModel[]
				{
                    nameViewModel = new NameViewModel(),
					Recorder = new RecorderViewModel(this, "Free Route"),
					rehearseModeState = new LedSwitchAssignerControlViewModel(),
					recorderNumber = new RealAsIntAssignerControlViewModel(),	
				});
			recorderNumber.RealAsIntValueChanged += OnRecorderNumberChanged;
            // The current values are pushed once by hand because the handlers run only on later
            // changes. Without this the recorder would start out of step with the controls.
            Recorder.AddOptionsAndRemoveStream(recorderNumber.RealAsIntValue);
            rehearseModeState.BoolLedStateChanged += OnRehearseModeStateChanged;
            Recorder.CloneMenuAndRemoveStream(rehearseModeState.BoolLedState);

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

        /// <summary>
        /// The state argument picks the control's on command or an off.
        /// </summary>
        void IHostsRecorder.RequestSetRehearseModeState(bool state)
        {
            if (state)
                rehearseModeState.ActualOnCommand.Execute(null);
            else
                rehearseModeState.SendOff();
        }

        void IHostsRecorder.RequestSetRecorderNumber(int number)
        {
            recorderNumber.RequestSetValue(number);
        }

        private void OnRecorderNumberChanged(object sender, EventArgs e)
        {
            // The new value is read from the control that raised the event, not from the field.
            var control = sender as RealAsIntAssignerControlViewModel;
            Recorder.AddOptionsAndRemoveStream(control.RealAsIntValue);
        }

        private void OnRehearseModeStateChanged(object sender, EventArgs e)
        {
            var control = sender as LedSwitchAssignerControlViewModel;
            Recorder.Rehearse.Display(control.BoolLedState);
        }

        public void LoadInScope(AssignerScope assignerScope)
        {
            // Each string is the key under which the scope builds that control.
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
			{
				{rehearseModeState, "RehearseModeState"},
				{recorderNumber, "RecorderNumber"},
			});
		}

		public override string ToString()
		{
            var hostName = nameViewModel;
			// After Dispose has cleared the field, this falls back to the base text.
			if (hostName == null) return base.ToString();
			return hostName + " Recorder host";
		}

		protected override void Dispose (bool disposing)
		{
			// The finally block makes base.Dispose run even if clearing the fields throws.
			try
			{
				if (disposing)
				{
					nameViewModel = null;
					rehearseModeState = null;
                    recorderNumber = null;
				}
			}
			finally
			{
				base.Dispose (disposing);
			}
		}
        
    }
}
