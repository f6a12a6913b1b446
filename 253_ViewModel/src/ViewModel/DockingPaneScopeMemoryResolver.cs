/*
 * Hosts a recorder view model and the two assigner controls that drive it: a LED switch for
 * rehearse mode and an integer control for the recorder number. The constructor creates all four
 * children, pushes each control's current value into the recorder, and subscribes to their change
 * events so later values follow. LoadInScope binds the controls to assigner functions. The
 * IHostsRecorder members send requests through those same controls rather than to the recorder
 * directly.
 */
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.ViewModel.IO;
using System;
using System.Collections.Generic;

namespace ViewModel
{
	internal class DockingPaneScopeMemoryResolver : ContainerViewModel, IHostsRecorder, ILoadsInAssignerScope
	{
		private NameViewModel nameViewModel;

		private LedSwitchAssignerControlViewModel rehearseAssignerControlViewModel;

		private RealAsIntAssignerControlViewModel recorderNumberAssignerControlViewModel;

		private RecorderViewModel recorder;

		public RecorderViewModel Recorder
		{
			get
			{
				return this.recorder;
			}
			private set
			{
				this.recorder = value;
			}
		}

		NameViewModel PRIRORA.ViewModel.IO.IHostsRecorder.Name
		{
			get
			{
				return this.nameViewModel;
			}
		}

		public DockingPaneScopeMemoryResolver(string name)
		{
			// Each field is assigned inside the array initializer, so children are added in this
			// order. The recorder receives this host and the fixed text "Free Route".
			base.AddChildren(new PRIRORA.UIFramework.ViewModel[] { this.nameViewModel = new NameViewModel(), this.Recorder = new RecorderViewModel(this, "Free Route"), this.rehearseAssignerControlViewModel = new LedSwitchAssignerControlViewModel(), this.recorderNumberAssignerControlViewModel = new RealAsIntAssignerControlViewModel() });
			this.recorderNumberAssignerControlViewModel.RealAsIntValueChanged += new EventHandler(this.recorderNumberAssignerControlViewModel_RealAsIntValueChanged);
			// Seeds the recorder with the current number before any change event fires; the
			// rehearse state is seeded the same way two lines down.
			this.Recorder.HideConditionAndLoadEditor(this.recorderNumberAssignerControlViewModel.RealAsIntValue);
			this.rehearseAssignerControlViewModel.BoolLedStateChanged += new EventHandler(this.rehearseAssignerControlViewModel_BoolLedStateChanged);
			this.Recorder.CopyCommandAndLoadEditor(this.rehearseAssignerControlViewModel.BoolLedState);
			this.nameViewModel.Display(name);
		}

		void PRIRORA.ViewModel.IO.IHostsRecorder.RequestSetRehearseModeState(bool state)
		{
			// Runs the on command or sends an off, according to the requested state.
			if (state)
			{
				this.rehearseAssignerControlViewModel.ActualOnCommand.Execute(null);
			}
			else
			{
				this.rehearseAssignerControlViewModel.SendOff();
			}
		}

		void PRIRORA.ViewModel.IO.IHostsRecorder.RequestSetRecorderNumber(int number)
		{
			// The number reaches the recorder only when the control raises RealAsIntValueChanged
			// and the handler below forwards it.
			this.recorderNumberAssignerControlViewModel.RequestSetValue(number);
		}

		private void recorderNumberAssignerControlViewModel_RealAsIntValueChanged(object sender, EventArgs e)
		{
			// Reads the value from the sender, which is taken to be the control this handler was
			// subscribed to.
			RealAsIntAssignerControlViewModel realAsIntAssignerControlViewModel = sender as RealAsIntAssignerControlViewModel;
			this.Recorder.HideConditionAndLoadEditor(realAsIntAssignerControlViewModel.RealAsIntValue);
		}

		private void rehearseAssignerControlViewModel_BoolLedStateChanged(object sender, EventArgs e)
		{
			LedSwitchAssignerControlViewModel ledSwitchAssignerControlViewModel = sender as LedSwitchAssignerControlViewModel;
			this.Recorder.Rehearse.Display(ledSwitchAssignerControlViewModel.BoolLedState);
		}

		public void LoadInScope(AssignerScope assignerScope)
		{
			// Maps each control to the assigner function name it is bound to in the given scope.
			PRIRORA.UIFramework.Assigner.Extensions.BuildAssignerControls(assignerScope, new Dictionary<IBuildsAssignerControl, string>()
			{
				{ this.rehearseAssignerControlViewModel, "RehearseModeState" },
				{ this.recorderNumberAssignerControlViewModel, "RecorderNumber" }
			});
		}

		public override string ToString()
		{
			NameViewModel nameViewModel = this.nameViewModel;
			if (nameViewModel == null)
			{
				return base.ToString();
			}
			// Joins the name view model's ToString text with " Recorder host". After Dispose
			// clears the field, the base text is returned instead.
			return string.Concat(nameViewModel, " Recorder host");
		}

		protected override void Dispose(bool disposing)
		{
			try
			{
				// Only the three control references are cleared, and Recorder keeps its reference.
				// base.Dispose always runs because it sits in finally.
				if (disposing)
				{
					this.nameViewModel = null;
					this.rehearseAssignerControlViewModel = null;
					this.recorderNumberAssignerControlViewModel = null;
				}
			}
			finally
			{
				base.Dispose(disposing);
			}
		}
	}
}
