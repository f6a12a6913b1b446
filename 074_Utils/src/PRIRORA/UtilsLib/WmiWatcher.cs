namespace PRIRORA.UtilsLib
{
	using System;
	using System.Diagnostics;
	using System.Management;

	/// <summary>
	/// Wraps a ManagementEventWatcher.
	/// </summary>
	public class WmiWatcher : IDisposable
	{
		private readonly TraceSource traceSource;
		private readonly ManagementEventWatcher watcher;
		private bool disposed;

		/// <summary>
		/// Initializes a new instance of the <see cref="WmiWatcher"/> class.
		/// </summary>
		/// <param name="query">query string.</param>
		/// <param name="handler">event handler.</param>
		/// <param name="traceSource">tracing.</param>
		public WmiWatcher(string query, EventArrivedEventHandler handler, TraceSource traceSource)
		{
			this.traceSource = traceSource;
			try
			{
				// If any step here throws, the error is only traced and the instance is still
				// built, possibly with a watcher that never started.
				this.watcher = new ManagementEventWatcher();
				this.watcher.EventArrived += handler;
				this.watcher.Query = new WqlEventQuery(query);
				// Watching begins at construction, so events can reach the handler before the
				// constructor returns.
				this.watcher.Start();
			}
			catch (Exception ex)
			{
				this.traceSource.TraceEvent(TraceEventType.Error, 0, "Exception when initialising WmiWatcher object {0}", ex);
			}
		}

		/// <summary>
		/// Part of the Dispose pattern.
		/// </summary>
		/// <param name="disposing">dispose pattern.</param>
		protected virtual void Dispose(bool disposing)
		{
			if (this.disposed)
			{
				return;
			}

			// The watcher is stopped before it is disposed so no further events are raised.
			if (disposing && this.watcher != null)
			{
				// Code to dispose the managed resources of the class
				this.watcher.Stop();
				this.watcher.Dispose();
			}

			// release any references held.
			this.disposed = true;
		}

		/// <summary>
		/// Disposes the instance.
		/// </summary>
		public void Dispose()
		{
			// Call Dispose(true)
			this.Dispose(true);

			// Take yourself off of the Finalization queue
			// to prevent finalization code for this object
			// from executing a second time.
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Starts watching.
		/// </summary>
		public void Start()
		{
			try
			{
				// Start and Stop dereference the watcher without a null check; the resulting
				// exception is caught and traced like any other.
				this.watcher.Start();
			}
			catch (Exception ex)
			{
				this.traceSource.TraceEvent(TraceEventType.Error, 0, "WmiWatcher Exception during Start() {0}", ex);
			}
		}

		/// <summary>
		/// Stops watching.
		/// </summary>
		public void Stop()
		{
			try
			{
				this.watcher.Stop();
			}
			catch (Exception ex)
			{
				this.traceSource.TraceEvent(TraceEventType.Error, 0, "WmiWatcher Exception during Stop() {0}", ex);
			}
		}
	}
}
