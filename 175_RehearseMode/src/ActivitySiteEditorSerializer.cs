/*
 * Keeps one process-wide list of recorders, shared by every instance and guarded by locking that
 * list. Adding or removing a recorder changes the list and its number-change subscription under
 * the lock. Then, outside the lock, it raises the matching static event followed by the general
 * change event.
 */
namespace RehearseMode
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using PRIRORA.NetworkTypes;
	using PRIRORA.RehearseMode;


	internal class ActivitySiteEditorSerializer
	{
		/// <summary>
		/// Static, so all instances share one list, and every read or write locks on it.
		/// </summary>
		private static readonly List<Recorder> recorders = new List<Recorder>();
		public static Recorder[] GenerateAssembly
		{
			get
			{
				lock (recorders)
				{
					return recorders.ToArray();
				}
			}
		}

		public static Recorder[] DisconnectPage
		{
			get
			{
				lock (recorders)
				{
					// Recorders numbered 0 are left out and the rest are sorted by number, so
					// numbers 3, 0, 1 give [1, 3].
					return recorders.Where(item => item.RecorderNumber != 0).OrderBy(item => item.RecorderNumber).ToArray();
				}
			}
		}

		public void ViewServer(Recorder recorder)
		{
			lock (recorders)
			{
				recorders.Add(recorder);
				// Adding the same recorder twice stores it twice and subscribes twice, and
				// ConnectDatabase removes only one of each.
				recorder.RecorderNumberChanged += OnRecorderNumberChanged;
			}

			RaiseRecorderAdded(recorder);
			SelectProject();
		}

		public void ConnectDatabase(Recorder recorder)
		{
			lock (recorders)
			{
				recorder.RecorderNumberChanged -= OnRecorderNumberChanged;
				recorders.Remove(recorder);
			}

			RaiseRecorderRemoved(recorder);
			SelectProject();
		}


		private void OnRecorderNumberChanged(object sender, IntValueEventArgs args)
		{
			Recorder recorder = (Recorder)sender;

			// Only a change to 0 raises the unnumbered event, but every change raises the general
			// one.
			if (recorder.RecorderNumber == 0)
			{
				RaiseRecorderUnnumbered(recorder);
			}

			SelectProject();
		}


		public static event EventHandler<RecorderEventArgs> cancelAvailable;

		private void RaiseRecorderAdded(Recorder recorder)
		{
			cancelAvailable?.Invoke(this, new RecorderEventArgs(recorder));
		}

		public static event EventHandler<RecorderEventArgs> containerDisposed;

		private void RaiseRecorderRemoved(Recorder recorder)
		{
			containerDisposed?.Invoke(this, new RecorderEventArgs(recorder));
		}

		public static event EventHandler<RecorderEventArgs> sessionPosition;

		private void RaiseRecorderUnnumbered(Recorder recorder)
		{
			sessionPosition?.Invoke(this, new RecorderEventArgs(recorder));
		}

		public static event EventHandler generatorInstance;

		public void SelectProject()
		{
			generatorInstance?.Invoke(this, EventArgs.Empty);
		}
	}
}
