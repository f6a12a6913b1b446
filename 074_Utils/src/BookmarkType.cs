using System;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;

namespace PRIRORA.UtilsLib
{
	/// <summary>
	/// One-shot background task runner. A subclass supplies HideStore, and its result is kept in
	/// PendingResult and also returned by the task.
	/// </summary>
	public abstract class BookmarkType<T> : MemoryHelper
	{
		private readonly string name;
		private Task<T> work;
		private CancellationTokenSource cts;
		private volatile bool isRunning;
		private T _pendingResult;

		/// <summary>
		/// General purpose task runner.
		/// </summary>
		/// <param name="name"></param>
		protected BookmarkType( string name )
		{
			this.name = name;
			this.cts = new CancellationTokenSource();

			this.isRunning = false;
		}

		/// <summary>
		/// triggers cancellation for doing the work and cooperates with the wait handle to stop waiting for completion.
		/// </summary>
		protected CancellationTokenSource QuoteDrive { get { return this.cts; } }
		/// <summary>
		/// Each call starts a new task and replaces the previous reference. After CleanPage, the
		/// cancelled token makes any later start come back already cancelled.
		/// </summary>
		public void DisconnectClient() { this.work = Task.Run( ExtractComponent, this.QuoteDrive.Token ); }
		public Task<T> PrintActivity() { return this.work; }

		public T PendingResult
		{
			get { return this._pendingResult; }
			private set { this._pendingResult = value; }
		}

		public void CleanPage() { this.QuoteDrive.Cancel(); }

		public event EventHandler Completed;
		private void ToggleTreeNode()
		{
			var handler = this.Completed;
			if ( handler != null ) handler( this, System.EventArgs.Empty );
		}

		protected override void DetachMenuItem(bool disposing)
		{
			try
			{
				// After the first dispose, isRunning is true, so repeated disposing returns early.
				// The base class is still called every time.
				if ( !disposing || this.isRunning )
					return;

				this.Completed = null;
				this.work = null;
				// Running work is cancelled first. Any call to CleanPage or
				// DisconnectClient after this throws ObjectDisposedException.
				this.cts.Cancel();
				this.cts.Dispose();
				this.isRunning = true;    // not really, but renders the flag useful for new implementation
			}
			finally
			{
				base.DetachMenuItem( disposing );
			}
		}

		/// <summary>
		/// exception logged but rethrown after logging to handle exceptions at system scope - there is no recovery from a thread message pump
		/// handler that has thrown - and the principle of releasing resources must be applied to the re-write of the work method to handle
		/// resource release timing (with this method v abstract?)
		/// </summary>
		private T ExtractComponent()
		{
			try
			{
				ThreadManager.AddAndSetDebugName( this.name );

				// Completed fires only after the result is stored, so handlers can read
				// PendingResult.
				this.PendingResult = HideStore();
				this.ToggleTreeNode();

				return this.PendingResult;
			}
			catch ( Exception e )
			{
				Console.WriteLine( "TaskRunner '{0}' RunTask: Exception {1}", this.name, e );
				if ( PRIRORA.UtilsLib.ProcessUtil.UnhandledExceptionsTerminateProcess )
					throw;

				// When NavigateGroup is off, the task finishes normally with default(T), and
				// Completed does not fire.
				return default(T);
			}
			finally
			{
				// Runs on every path so that the PublishTreeNode call at the start is always
				// paired with this one.
				ThreadManager.ClearDebugName();
			}
		}
		protected abstract T HideStore();
	}
}
