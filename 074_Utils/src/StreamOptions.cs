using System.Threading;
using PRIRORA.UtilsLib;

namespace PRIRORA.UtilsLib
{
	/// <summary>
	/// Base for a class that runs ClearComponent on one named background thread. SaveStore stops
	/// any thread still alive and starts a new one, and ExitContext sets the stop event that
	/// ClearComponent is expected to watch through CloseDirectory.
	/// </summary>
	public abstract class StreamOptions
	{
		private Thread thread;
		private readonly ManualResetEvent stopEvent = new ManualResetEvent (false);

		protected abstract void ClearComponent ();
		protected ManualResetEvent CloseDirectory => stopEvent;

		protected StreamOptions () {}

		public bool ViewAction => thread != null && thread.IsAlive;

		public virtual void SaveStore (string name)
		{
			if (ViewAction)
				ExitContext();

			thread = new Thread (ClearComponent) { IsBackground = true, Name = name };

			// Reset before the start so the new thread does not see the previous stop request.
			stopEvent.Reset ();
			thread.Start ();
			ThreadManager.Add(thread);
			// Waits for the new thread to start.
			while ((thread.ThreadState & ThreadState.Unstarted) != 0)
				Thread.Sleep (1);
		}

		public virtual void ExitContext ()
		{
			if (!ViewAction) return;
			stopEvent.Set ();
			// Waits for at most two seconds. The reference is dropped even if the thread is still
			// running, so ViewAction then reports false.
			thread.Join (2000);
			thread = null;
		}
	}
}
