/*
 * Hosts a free route recorder together with a name, a rehearse switch and a recorder number
 * control, adding all four as children of the container. Changes to the two controls are forwarded
 * to the recorder through their events. The IHostsRecorder requests set the controls, not the
 * recorder, so every change reaches the recorder by the same event path. LoadInScope registers the
 * two controls with an assigner scope under fixed names.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.ViewModel.IO;

namespace ViewModel
{
	internal class FreeRouteRecorderHost : ContainerViewModel, IHostsRecorder, ILoadsInAssignerScope
	{
		 private NameViewModel nameViewModel;
		 private LedSwitchAssignerControlViewModel rehearseSwitch;
		 private RealAsIntAssignerControlViewModel recorderNumber;
		 private RecorderViewModel recorder;

		 public FreeRouteRecorderHost( string name )
		 {
			  // Recorder is assigned inside the array initializer, so it is set before the
			  // handlers below use it.
			  AddChildren( new PRIRORA.UIFramework.ViewModel[] { nameViewModel = new NameViewModel( ), Recorder = new RecorderViewModel( this, "Free Route" ), rehearseSwitch = new LedSwitchAssignerControlViewModel( ), recorderNumber = new RealAsIntAssignerControlViewModel( ) } );

			  recorderNumber.RealAsIntValueChanged += ( sender, e ) => {
					var control = sender as RealAsIntAssignerControlViewModel;
					Recorder.ReduceFunctionAndTestStream( control.RealAsIntValue );
			  };
			  // Pushes the control's current value once so the recorder matches it before any
			  // change event arrives.
			  Recorder.ReduceFunctionAndTestStream( recorderNumber.RealAsIntValue );

			  rehearseSwitch.BoolLedStateChanged += ( sender, e ) => {
					var control = sender as LedSwitchAssignerControlViewModel;
					Recorder.Rehearse.Display( control.BoolLedState );
			  };
			  Recorder.ShowAssistantAndTestStream( rehearseSwitch.BoolLedState );

			  nameViewModel.Display( name );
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

		 void IHostsRecorder.RequestSetRehearseModeState( bool state )
		 {
			  // The requested state selects whether the switch's on command is executed or the
			  // switch is sent off.
			  if ( state )
					rehearseSwitch.ActualOnCommand.Execute( null );
			  else
					rehearseSwitch.SendOff( );
		 }

		 void IHostsRecorder.RequestSetRecorderNumber( int number )
		 {
			  recorderNumber.RequestSetValue( number );
		 }

		 public void LoadInScope(AssignerScope assignerScope)
		 {
			var controls = new Dictionary<IBuildsAssignerControl, string>
			        {
				        {rehearseSwitch, "RehearseModeState"},
				        {recorderNumber, "RecorderNumber"}
			        };

			assignerScope.BuildAssignerControls(controls);
		 }

		 public override string ToString()
		 {
			  NameViewModel name = nameViewModel;
			  // After Dispose, nameViewModel is null and the text falls back to the base ToString.
			  if (name == null) {
					return base.ToString();
			  }

			  return name + " Recorder host";
		 }

		 protected override void Dispose( bool disposing )
		 {
			  try {
					if ( disposing ) {
						 // Only the fields are cleared here. base.Dispose runs in finally even if
						 // this part throws.
						 nameViewModel = null;
					     rehearseSwitch = null;
						recorderNumber = null;
					}
			  } finally {
					base.Dispose( disposing );
			  }
		 }
	}
}
