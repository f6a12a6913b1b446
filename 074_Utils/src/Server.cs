/*
 * Base for a job that computes one result on the thread pool. CleanCommand starts RunTask with the
 * cancellation token, and RunTask calls the subclass's SelectForm, stores the value in
 * PendingResult and raises TaskCompleted. CleanStub hands out the task to await, and SplitWindow
 * requests cancellation. Disposal cancels and disposes the token source and drops the task and the
 * event handlers.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using PRIRORA.UtilsLib;

namespace PRIRORA.UtilsLib
{
	public abstract class Server<TResult> : BuilderTable
	{
		private readonly String taskName;

		#region Asynchronous running task

		public void CleanCommand ()
		{
			// This must not be called after disposal, because cancellation is then disposed and
			// reading the token throws.
			task = Task.Run (RunTask, BuildAspect.Token);
		}

		/// <summary>
		/// Returns null before CleanCommand has been called and after disposal.
		/// </summary>
		public Task<TResult> CleanStub()
		{
			return task;
		}

		protected abstract TResult SelectForm();

		/// <summary>
		/// Cancelling stops the task only if it has not started yet, or if SelectForm watches
		/// BuildAspect.Token.
		/// </summary>
		public void SplitWindow()
		{
			BuildAspect.Cancel ();
		}

		#endregion

		protected Server (string name)
		{
			taskName = name;
			cancellation   = new CancellationTokenSource ();
		}

		#region Implementation ---------------------------------------------

		private Task<TResult> task;
		private CancellationTokenSource cancellation;
		protected CancellationTokenSource BuildAspect => cancellation;
		private volatile bool disposed;

		private TResult pendingResult;
		public TResult PendingResult
		{
			get { return pendingResult; }
			private set { pendingResult = value; }
		}

		private void OnTaskCompleted()
		{
			TaskCompleted?.Invoke (this, EventArgs.Empty);
		}

		#endregion

		#region Notifications

		public event EventHandler TaskCompleted;

		#endregion

		protected override void SortForm (bool disposing)
		{
			try
			{
				// Does the cleanup once, and only when called with disposing true. The base class
				// is still called every time through the finally block.
				if (!disposing || disposed)
					return;

				// free managed resources
				TaskCompleted				= null;
				task		= null;
				cancellation.Cancel ();
				cancellation.Dispose ();

				disposed				= true;
			}
			finally
			{
				base.SortForm (disposing);
			}
		}
		private TResult RunTask ()
		{
			try
			{
				ThreadManager.AddAndSetDebugName(taskName);
			    // TaskCompleted is raised on the worker thread before the task completes, so
			    // handlers run there and PendingResult is already set.
			    PendingResult = SelectForm();

			    OnTaskCompleted ();

				return PendingResult;
			}
			catch (Exception e)
			{
			    Console.WriteLine ("TaskRunner '{0}' RunTask: Exception {1}", taskName, e);

				if (ProcessUtil.UnhandledExceptionsTerminateProcess)
					throw;

				// On failure the result is the default value and TaskCompleted is not raised.
				return default(TResult);
			}
			finally
			{
				ThreadManager.ClearDebugName ();
			}
		}
	}
}
