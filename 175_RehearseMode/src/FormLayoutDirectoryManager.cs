/*
 * Keeps one process-wide list of Recorder objects, shared by all instances of this manager, and
 * announces changes to it through static events. Adding or removing a recorder changes the list
 * under a lock on that list. The same step subscribes the manager to, or unsubscribes it from,
 * that recorder's number changes. Events are raised only after the lock is released, with the
 * manager instance as sender. Every add, remove or number change ends with RecordersChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.RehearseMode;

namespace RehearseMode
{
	internal class FormLayoutDirectoryManager
	{
		public FormLayoutDirectoryManager()
		{
		}

		public static event EventHandler<RecorderEventArgs> RecorderAdded;

		public static event EventHandler<RecorderEventArgs> RecorderRemoved;

		public static event EventHandler<RecorderEventArgs> RecorderUnnumbered;

		public static event EventHandler RecordersChanged;

		/// <summary>
		/// Copies the list while holding the lock, so callers can enumerate the result while other
		/// threads add or remove recorders.
		/// </summary>
		public static Recorder[] AllRecorders
		{
			get
			{
				Recorder[] result;
				lock (FormLayoutDirectoryManager.recorders)
				{
					result = FormLayoutDirectoryManager.recorders.ToArray();
				}
				return result;
			}
		}

		/// <summary>
		/// Leaves out recorders whose number is 0 and sorts the rest in ascending order; for
		/// example, numbers 3, 0, 1 give recorders 1 and 3.
		/// </summary>
		public static Recorder[] NumberedRecorders
		{
			get
			{
				Recorder[] result;
				lock (FormLayoutDirectoryManager.recorders)
				{
					result = Enumerable.ToArray<Recorder>(Enumerable.OrderBy<Recorder, int>(Enumerable.Where<Recorder>(FormLayoutDirectoryManager.recorders, (Recorder recorder) => recorder.RecorderNumber != 0), (Recorder recorder) => recorder.RecorderNumber));
				}
				return result;
			}
		}

		/// <summary>
		/// List.Add allows duplicates, so adding the same recorder twice stores it twice and
		/// subscribes the handler twice.
		/// </summary>
		public void AddRecorder(Recorder recorder)
		{
			lock (FormLayoutDirectoryManager.recorders)
			{
				FormLayoutDirectoryManager.recorders.Add(recorder);
				recorder.RecorderNumberChanged += this.OnRecorderNumberChanged;
			}
			this.OnRecorderAdded(recorder);
			this.NotifyRecordersChanged();
		}

		/// <summary>
		/// List.Remove takes out only the first occurrence, and the handler is unsubscribed before
		/// the recorder leaves the list.
		/// </summary>
		public void RemoveRecorder(Recorder recorder)
		{
			lock (FormLayoutDirectoryManager.recorders)
			{
				recorder.RecorderNumberChanged -= this.OnRecorderNumberChanged;
				FormLayoutDirectoryManager.recorders.Remove(recorder);
			}
			this.OnRecorderRemoved(recorder);
			this.NotifyRecordersChanged();
		}

		/// <summary>
		/// A new number of 0 means the recorder is unnumbered, so RecorderUnnumbered is raised
		/// before RecordersChanged. Any other number raises only RecordersChanged.
		/// </summary>
		private void OnRecorderNumberChanged(object sender, IntValueEventArgs e)
		{
			Recorder recorder = (Recorder)sender;
			if (recorder.RecorderNumber == 0)
			{
				this.OnRecorderUnnumbered(recorder);
			}
			this.NotifyRecordersChanged();
		}

		private void OnRecorderAdded(Recorder recorder)
		{
			EventHandler<RecorderEventArgs> eventHandler = FormLayoutDirectoryManager.RecorderAdded;
			if (eventHandler != null)
			{
				eventHandler(this, new RecorderEventArgs(recorder));
			}
		}

		private void OnRecorderRemoved(Recorder recorder)
		{
			EventHandler<RecorderEventArgs> eventHandler = FormLayoutDirectoryManager.RecorderRemoved;
			if (eventHandler != null)
			{
				eventHandler(this, new RecorderEventArgs(recorder));
			}
		}

		private void OnRecorderUnnumbered(Recorder recorder)
		{
			EventHandler<RecorderEventArgs> eventHandler = FormLayoutDirectoryManager.RecorderUnnumbered;
			if (eventHandler != null)
			{
				eventHandler(this, new RecorderEventArgs(recorder));
			}
		}

		public void NotifyRecordersChanged()
		{
			EventHandler eventHandler = FormLayoutDirectoryManager.RecordersChanged;
			if (eventHandler == null)
			{
				return;
			}
			eventHandler(this, EventArgs.Empty);
		}

		/// <summary>
		/// Static, so every instance shares it, and it is also the lock object for every access.
		/// </summary>
		private static readonly List<Recorder> recorders = new List<Recorder>();
	}
}
