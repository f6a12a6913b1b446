/*
 * Hosts a recorder view model labelled "Free Route", together with a name and two assigner
 * controls: an LED switch for rehearse mode and an integer control for the recorder number.
 * Changes on the controls are pushed into the recorder through event handlers. Requests from the
 * recorder go out through the IHostsRecorder methods as commands on those controls. LoadInScope
 * binds the two controls to their assigner function names.
 */
using System;
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.ViewModel.IO;


namespace ViewModel
{
	internal class WindowLayoutConditionInfo : ContainerViewModel, IHostsRecorder, ILoadsInAssignerScope
	{
		#region Private Members

		private NameViewModel valuesMap;
		private LedSwitchAssignerControlViewModel previousColorAndwindowHeader;
		private RealAsIntAssignerControlViewModel fontInitializedAndwindowHeader;

		private RecorderViewModel handlerCacheAndwindowHeader;


		#endregion // Private Members

		#region Construction

		public WindowLayoutConditionInfo( string activeManager )
		{
			// The fields are assigned inside the array initializer, so each child is registered
			// and stored in one step.
			AddChildren( new PRIRORA.UIFramework.ViewModel[] { this.valuesMap = new NameViewModel(),
										  this.Recorder = new RecorderViewModel( this, "Free Route" ),
										  this.previousColorAndwindowHeader = new LedSwitchAssignerControlViewModel(),
										  this.fontInitializedAndwindowHeader = new RealAsIntAssignerControlViewModel()  } );

			this.fontInitializedAndwindowHeader.RealAsIntValueChanged += CloneEditorAndDisconnectNetwork;
			// After subscribing, the current value is pushed once, so the recorder starts in sync
			// without waiting for a change event.
			this.Recorder.ResolveSolutionAndDisconnectNetwork( fontInitializedAndwindowHeader.RealAsIntValue );

			this.previousColorAndwindowHeader.BoolLedStateChanged += ReplaceResourceAndDisconnectNetwork;
			// This mirrors the number control: the recorder's rehearse display starts with the
			// LED's current state.
			this.Recorder.DeleteReferenceAndDisconnectNetwork( previousColorAndwindowHeader.BoolLedState );

			this.valuesMap.Display( activeManager );
		}

		#endregion // Construction

		#region IHostsRecorder Members

		public RecorderViewModel Recorder
		{
			get { return this.handlerCacheAndwindowHeader; }
			private set { this.handlerCacheAndwindowHeader = value; }
		}

		NameViewModel IHostsRecorder.Name
		{
			get { return this.valuesMap; }
		}

		void IHostsRecorder.RequestSetRehearseModeState( bool activeManager )
		{
			// Issues the On command when the on state is requested and an Off otherwise; the recorder is updated only when
			// the LED state change comes back through ReplaceResourceAndDisconnectNetwork.
			if ( activeManager )
				this.previousColorAndwindowHeader.ActualOnCommand.Execute( null );
			else
				this.previousColorAndwindowHeader.SendOff( );
		}

		void IHostsRecorder.RequestSetRecorderNumber( int activeManager )
		{
			// The recorder is not updated here. It changes only if the control later raises
			// RealAsIntValueChanged.
			this.fontInitializedAndwindowHeader.RequestSetValue( activeManager );
		}

		#endregion // IHostsRecorder Members

		#region Event Handling

		private void CloneEditorAndDisconnectNetwork( object activeManager, EventArgs wrapperSet )
		{
			// The handler expects the sender to be the subscribed control. Any other sender would
			// give null and throw on the next line.
			RealAsIntAssignerControlViewModel d = activeManager as RealAsIntAssignerControlViewModel;
			this.Recorder.ResolveSolutionAndDisconnectNetwork( d.RealAsIntValue );
		}

		private void ReplaceResourceAndDisconnectNetwork( object activeManager, EventArgs wrapperSet )
		{
			LedSwitchAssignerControlViewModel d = activeManager as LedSwitchAssignerControlViewModel;
			this.Recorder.Rehearse.Display( d.BoolLedState );
		}

		#endregion // Event Handling

		public void LoadInScope( AssignerScope assignerScope )
		{
			// Binds each control to its assigner function name, so the controls can receive and
			// send those values.
			assignerScope.BuildAssignerControls(
				new Dictionary<IBuildsAssignerControl, string>()
				{
					{ this.previousColorAndwindowHeader, "RehearseModeState" },
					{ this.fontInitializedAndwindowHeader, "RecorderNumber"},
				} );
		}

		public override string ToString()
		{
			NameViewModel d = this.valuesMap;
			// The name's own ToString supplies the prefix. After disposal the name field is null,
			// so the base ToString is used.
			return d == null ? base.ToString() : d + " Recorder host";
		}

		#region Disposal

		protected override void Dispose( bool disposing )
		{
			// The finally block ensures the base disposal runs even if clearing the fields fails.
			// The fields are cleared only for managed disposal.
			try
			{
				if ( disposing )
				{
					this.valuesMap = null;
					this.previousColorAndwindowHeader = null;
					this.fontInitializedAndwindowHeader = null;
				}
			}
			finally
			{
				base.Dispose( disposing );
			}
		}

		#endregion // Disposal
	}
}
