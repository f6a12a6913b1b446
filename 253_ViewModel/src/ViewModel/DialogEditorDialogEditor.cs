/*
 * Hosts a recorder view model with a name display and two assigner controls: an LED switch for
 * rehearse mode and an integer control for the recorder number. Requests arriving through
 * IHostsRecorder are sent to the controls, and each control's change event then passes the new
 * value on to the recorder. LoadInScope binds both controls to their keys in an assigner scope.
 */
using System.Collections.Generic;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.ViewModel.IO;

namespace ViewModel
{
	class DialogEditorDialogEditor : ContainerViewModel, IHostsRecorder, ILoadsInAssignerScope
	{
		private NameViewModel name;
		private LedSwitchAssignerControlViewModel rehearseModeControl;
		private RealAsIntAssignerControlViewModel recorderNumberControl;
		private RecorderViewModel recorder;

		public DialogEditorDialogEditor(string hostName)
		{
			// Arguments are evaluated left to right, so the recorder receives this host after name
			// is set but before either control is assigned.
			AddChildren(name = new NameViewModel(), Recorder = new RecorderViewModel(this, "Free Route"),
				rehearseModeControl = new LedSwitchAssignerControlViewModel(),
				recorderNumberControl = new RealAsIntAssignerControlViewModel());
			recorderNumberControl.RealAsIntValueChanged += OnRecorderNumberChanged;
			// The current value is pushed once here so the recorder starts in step with the
			// control before any change event fires.
			Recorder.SortGroupAndExtractControl(recorderNumberControl.RealAsIntValue);

			rehearseModeControl.BoolLedStateChanged += OnRehearseModeStateChanged;
			Recorder.ConnectProcessAndExtractControl(rehearseModeControl.BoolLedState);

			name.Display(hostName);
		}

		public RecorderViewModel Recorder
		{
			get { return recorder; }
			private set { recorder = value; }
		}

		NameViewModel IHostsRecorder.Name { get { return name; } }
		void IHostsRecorder.RequestSetRehearseModeState(bool state)
		{
			// The requested state picks the control's on command or an off.
			if (state)
				rehearseModeControl.ActualOnCommand.Execute(null);
			else
				rehearseModeControl.SendOff();
		}

		void IHostsRecorder.RequestSetRecorderNumber(int number)
		{
			recorderNumberControl.RequestSetValue(number);
		}

		private void OnRecorderNumberChanged(object sender, System.EventArgs args)
		{
			// The sender is expected to be the recorder number control; any other sender gives
			// null and the next line throws.
			var control = sender as RealAsIntAssignerControlViewModel;
			Recorder.SortGroupAndExtractControl(control.RealAsIntValue);
		}

		private void OnRehearseModeStateChanged(object sender, System.EventArgs args)
		{
			var control = sender as LedSwitchAssignerControlViewModel;
			Recorder.Rehearse.Display(control.BoolLedState);
		}

		public void LoadInScope(AssignerScope assignerScope)
		{
			assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
			{
				{ rehearseModeControl, "RehearseModeState" },
				{ recorderNumberControl, "RecorderNumber" },
			});
		}

		public override string ToString()
		{
			var currentName = name;
			return currentName == null ? base.ToString() : currentName + " Recorder host";
		}

		protected override void Dispose(bool disposing)
		{
			try
			{
				// Only the name and control references are cleared, recorder is kept, and
				// base.Dispose runs even if clearing throws.
				if (disposing)
				{
					name = default(NameViewModel);
					rehearseModeControl = default(LedSwitchAssignerControlViewModel);
					recorderNumberControl = default(RealAsIntAssignerControlViewModel);
				}
			}
			finally
			{
				base.Dispose(disposing);
			}
		}
	}
}
