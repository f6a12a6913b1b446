/*
 * Keeps one static list of recorders shared by all instances, guarded by locking the list itself.
 * Adding or removing a recorder changes the list and its number-change subscription under the
 * lock. The recorder event, then variableHandle, is raised after the lock is released, so handlers
 * can read JoinCondition or SortStream. A recorder whose number becomes zero raises namesInstance
 * before variableHandle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.RehearseMode;
using NetworkTypes = PRIRORA.NetworkTypes;

namespace RehearseMode
{
	internal class OptionsHelperDatabaseEditor
	{
		private static readonly List<Recorder> recorders = new List<Recorder>();

		public static Recorder[] JoinCondition
		{
			get
			{
				// Returns a copy, so callers can iterate it while the list changes.
				lock (recorders)
					return recorders.ToArray();
			}
		}

		public static Recorder[] SortStream
		{
			get
			{
				// Drops unnumbered recorders and sorts the rest ascending: numbers 3, 0, 1 give
				// the recorders numbered 1 and 3.
				lock (recorders)
					return recorders.Where(recorder => recorder.RecorderNumber != 0).OrderBy(recorder => recorder.RecorderNumber).ToArray();
			}
		}

		public void DisconnectStub(Recorder recorder)
		{
			lock (recorders)
			{
				recorders.Add(recorder);
				recorder.RecorderNumberChanged += OnRecorderNumberChanged;
			}

			OnRecorderAdded(recorder);
			ProcessDrive();
		}

		public void TestEmulator(Recorder recorder)
		{
			lock (recorders)
			{
				recorder.RecorderNumberChanged -= OnRecorderNumberChanged;
				recorders.Remove(recorder);
			}

			OnRecorderRemoved(recorder);
			ProcessDrive();
		}

		private void OnRecorderNumberChanged(object sender, NetworkTypes.IntValueEventArgs e)
		{
			var recorder = (Recorder)sender;
			if (recorder.RecorderNumber == 0)
				OnRecorderUnnumbered(recorder);

			ProcessDrive();
		}

		public static event EventHandler<RecorderEventArgs> firstLog;

		private void OnRecorderAdded(Recorder recorder)
		{
			if (firstLog != null)
				firstLog(this, new RecorderEventArgs(recorder));
		}

		public static event EventHandler<RecorderEventArgs> timerHandle;

		private void OnRecorderRemoved(Recorder recorder)
		{
			if (timerHandle != null)
				timerHandle(this, new RecorderEventArgs(recorder));
		}

		public static event EventHandler<RecorderEventArgs> namesInstance;

		private void OnRecorderUnnumbered(Recorder recorder)
		{
			if (namesInstance != null)
				namesInstance(this, new RecorderEventArgs(recorder));
		}

		public static event EventHandler variableHandle;

		public void ProcessDrive()
		{
			// Copies the delegate first so a concurrent unsubscribe cannot null it between the
			// check and the call.
			var handler = variableHandle;
			if (handler != null)
				handler(this, EventArgs.Empty);
		}
	}
}
