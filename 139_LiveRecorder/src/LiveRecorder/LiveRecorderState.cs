/*
 * Holds the single Recorder behind a Live Recorder device and passes settings between it and the
 * driver. Requests come in through RequestNewValues and are kept until a recorder exists, then
 * applied once and cleared. Recorder change events go back out through the SettingsChange callback
 * as partial settings. StartStateMachine builds the recorder, ResetState disposes it, and every
 * access to the recorder and the pending request is serialised on thisLock.
 */
using System;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.RehearseMode;

namespace LiveRecorder
{
	delegate void SettingsChange (LiveRecorderSettings settings);

	class LiveRecorderState : HardwareObject
	{
		readonly object thisLock = new object ();
		SettingsChange onSettingsChange;
		Recorder recorder;
		string address = String.Empty;
		private LiveRecorderSettings requested;

		public LiveRecorderState (SettingsChange onSettingsChange)
		{
			this.onSettingsChange = onSettingsChange;
		}

		public void StartStateMachine (Recorder.Factory recorderFactory, IProvidesRecorderIO recorderIO)
		{
			lock (thisLock)
			{
				// A second start is ignored, so the first recorder and its event subscriptions
				// stay in place.
				if (this.recorder != null)
				{
					return;
				}

				this.recorder = recorderFactory.BuildRecorder (recorderIO);
				this.recorder.Name = address;
				// Applies any request made before the recorder existed; the handlers are attached
				// afterwards, so the full snapshot published below covers whatever this step
				// changed.
				MakeRequestCorrespond ();
				this.recorder.RecorderNumberChanged += RecorderNumberChanged;
				this.recorder.RehearseModeEngagedChanged += RehearseModeEngagedChanged;
			}


			// Published outside the lock so the callback never runs while thisLock is held.
			PublishUpdate (Get ());
		}

		public void ResetState ()
		{
			lock (thisLock)
			{
				requested = null;

				if (this.recorder == null)
				{
					return;
				}

				this.recorder.Dispose ();
				this.recorder = null;
			}
		}

		public void UpdateAddress (string address)
		{
			this.address = address;

			lock (thisLock)
			{
				if (this.recorder != null)
				{
					this.recorder.Name = this.address;
				}
			}
		}

		public LiveRecorderSettings Get ()
		{
			lock (thisLock)
			{
				if (this.recorder == null)
				{
					return null;
				}

				return new LiveRecorderSettings
				{
					RecorderNumber = this.recorder.RecorderNumber,
					RehearseModeEngaged = this.recorder.RehearseModeEngaged
				};
			}
		}

		public bool RequestNewValues (LiveRecorderSettings newValues)
		{
			lock (thisLock)
			{
				requested = newValues;
				return MakeRequestCorrespond ();
			}
		}

		bool MakeRequestCorrespond ()
		{
			if ((this.recorder == null) || (this.requested == null))
			{
				return false;
			}

			// Only fields that have a value are pushed; for example a request with RecorderNumber
			// 3 and RehearseModeEngaged null sets the number and leaves rehearse mode as it was.
			if (this.requested.RecorderNumber.HasValue)
			{
				this.recorder.RecorderNumber = this.requested.RecorderNumber.Value;
				
			}

			if (this.requested.RehearseModeEngaged.HasValue)
			{
				this.recorder.RehearseModeEngaged = this.requested.RehearseModeEngaged.Value;
			}

			this.requested = null;

			return true;
		}

		void PublishUpdate (LiveRecorderSettings settings)
		{
			// Copying the delegate first means a Dispose that clears the field between the check
			// and the call cannot turn it into a null invocation.
			SettingsChange handler = onSettingsChange;
			if (handler != null)
			{
				handler (settings);
			}
		}

		void RecorderNumberChanged (object sender, IntValueEventArgs e)
		{
			var r = sender as Recorder;

			PublishUpdate (new LiveRecorderSettings { RecorderNumber = r.RecorderNumber });
		}

		void RehearseModeEngagedChanged (object sender, BoolValueEventArgs e)
		{
			var r = sender as Recorder;

			PublishUpdate (new LiveRecorderSettings { RehearseModeEngaged = r.RehearseModeEngaged });

		}

		protected override void Dispose (bool disposing)
		{
			try
			{
				if (disposing)
				{
					ResetState ();
					onSettingsChange = null;
				}
			}
			finally
			{
				base.Dispose (disposing);
			}
		}

	}
}
