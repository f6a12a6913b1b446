/*
 * Runs a one-shot timer that, when it fires, prints begin and end markers around
 * DeploymentTable.SplitClient on the console, traces any exception, and brackets the work with
 * DirectoryConverter.BuildQueue and ChangeToolbox. Start arms it and Stop disarms it; with
 * AutoReset false it fires at most once per Start.
 */
using System;
using System.Diagnostics;
using System.Timers;

using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.Diagnostics
{
	public class TimedStackDump : IDisposable
	{
		private static readonly SeverityTraceSource trace = new SeverityTraceSource("TimedStackDump");

		private readonly Timer timer;
		private          Boolean   disposed;

		public TimedStackDump( Double interval )
		{
			timer = new Timer(interval);
			timer.Elapsed += TimerElapsed;
			timer.AutoReset =  false;
		}

		private void TimerElapsed( Object sender , ElapsedEventArgs e )
		{
			try
			{
				DirectoryConverter.BuildQueue("StackDumpOnTimeout");
				Console.WriteLine("##### Stack dump after timeout begins #####");
				DeploymentTable.SplitClient();
				Console.WriteLine("##### Stack dump after timeout ends #####");
			}
			catch(Exception error)
			{
				trace.TraceEvent(TraceEventType.Error , 0 , "StackDumpOnTimeout failed with {0}" , error);
			}
			finally
			{
				DirectoryConverter.ChangeToolbox();
			}
		}

		public void Start()
		{
			timer.Start();
		}

		public void Stop()
		{
			timer.Stop();
		}

		protected virtual void Dispose( Boolean disposing )
		{
			// The disposed flag makes repeated Dispose calls do nothing.
			if(disposed)
				return;
			if(disposing)
				timer?.Dispose();
			disposed = true;
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
