namespace PRIRORA.Diagnostics
{
#region Using Directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

using PRIRORA.CmdInterp;

using PRIRORA.UtilsLib;


#endregion

/// <summary>
/// Thread diagnostics for the console. A one-second timer keeps per-thread CPU deltas current, and
/// the list, stack and profile commands read those deltas.
/// </summary>
public static class TeltanexList
{
	#region Static Fields

	private static readonly Timer profilerTimer;

	private static Thread profilerThread;

	private static bool profilerRunning;

	private static readonly System.IO.TextWriter consoleOutput;

	#endregion Static Fields

	#region Constructors

	static TeltanexList()
	{
		// The timer starts in the static constructor, so sampling begins on first use of this
		// class and fires every 1000 ms until SETinterval changes it.
		profilerTimer = new Timer(UpdateTimes,null,1000,1000);
		// Captures the console writer in use now, so the profiler thread can later write to it
		// even if Console.Out has been redirected since.
		consoleOutput = Console.Out;
	}

	#endregion Constructors

	#region Static Methods

	public static void DisconnectAspect()
	{
	PartitionSerializer threadCommands = Singleton<PathConverter>.Instance.OrderStream("Threadtest", "The Thread Tester.");

	threadCommands.CheckMenuItem(new TreeNodeSerializer("List", "List all known threads (-r for just running threads)", new MethodAttribute(ListCommand),
		new BuilderStack[] { new ProjectTable('r', "running", "Show just running threads", new object[0]) }));
	threadCommands.CheckMenuItem(new TreeNodeSerializer("Stack", "Stack dump to the terminal (-r for just running threads)", new MethodAttribute(StackCommand),
		new BuilderStack[] { new ProjectTable('r', "running", "Show just running threads", new object[0]) }));
	threadCommands.CheckMenuItem(new TreeNodeSerializer("Thread", "<ID> Show stacktrace for thread with the given ID", new MethodAttribute(ThreadCommand),
		new BuilderStack[] { new TextFileManager("ID", "ID of thread to stacktrace", new object[0]) }));
	threadCommands.CheckMenuItem(new TreeNodeSerializer("PROfile", "Start/stop a basic profiler", new SymbolOptions(ToggleProfiler)));
	threadCommands.CheckMenuItem(new TreeNodeSerializer("SETinterval", "<milliseconds> Set the profiler interval", new MethodAttribute(SetIntervalCommand),
		new BuilderStack[] { new TextFileManager("Interval", "Interval between profiler runs", new object[0]) }));

	}

	/// <summary>
	/// Suspends the target just long enough to build its StackTrace. A helper thread keeps calling
	/// Resume every 200 ms until the trace is done, so the target cannot stay suspended if this
	/// thread stalls or throws.
	/// </summary>
	private static StackTrace CaptureStackTrace(Thread thread)
	{
		StackTrace stacktraceInfo;

		ThreadStart start = null;

		var threadWrapper = new
		                            {
			                            TargetThread = thread,
										ServiceStarted = new ManualResetEventSlim(),
			                            EventStackAvailable = new ManualResetEventSlim()
		                            };

		try
		{
			// The helper signals that it is running before the target is suspended. Without this
			// handshake the target could be suspended before anything exists to resume it.
			start = delegate
			        {
				        // Notify the worker thread we are up and going
				        threadWrapper.ServiceStarted.Set();

				        while (!threadWrapper.EventStackAvailable.Wait(200))
				        {
					        try
					        {
						        // Resume fails when the target is not suspended yet or has already
						        // been resumed, so exceptions are swallowed and the loop simply
						        // retries.
						        threadWrapper.TargetThread.Resume();
					        }
					        catch (Exception)
					        {
					        }
				        }
			        };

			new Thread(start).Start();

			// Wait till the worker thread is ready - then suspend its target thread
			threadWrapper.ServiceStarted.Wait();

			// Suspend must come after the helper is confirmed running. StackTrace(Thread, bool)
			// needs the target to be suspended.
			threadWrapper.TargetThread.Suspend();

			stacktraceInfo = null;

			try
			{
				stacktraceInfo = new StackTrace(threadWrapper.TargetThread, true);
			}
			catch (ThreadStateException)
			{
				// It didn't work - but this is OK (it can happen with certain background threads)
			}

			// Make sure we ALWAYS give the threads a chance to start and finish again
			try
			{
				// This explicit resume is the normal path. The helper's loop is only a fallback
				// until EventStackAvailable is set in the finally block.
				threadWrapper.TargetThread.Resume();
			}
			catch (ThreadStateException)
			{
				// Ignore - thread already got its stack trace
			}

			return stacktraceInfo;
		}
		finally
		{
			// Make sure we tell any waiting threads they can continue to run
			threadWrapper.EventStackAvailable.Set();
		}
	}

	/// <summary>
	/// Only WaitSleepJoin counts as inactive, so suspended, stopped and unstarted threads are all
	/// reported as active.
	/// </summary>
	private static bool IsThreadActive(Thread thread)
	{
		// Sleeping, waiting or joining threads are not reported as active
		if ((thread.ThreadState & System.Threading.ThreadState.WaitSleepJoin) == System.Threading.ThreadState.WaitSleepJoin)
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// Both outputs are in 100 ns units as returned by GetThreadTimes, and both are 0 when there is
	/// no native handle. The return code is ignored, so a failed call also leaves whatever was
	/// written.
	/// </summary>
	private static void ReadThreadTimes(ToolbarTokenServerLayout thread, out long kernelTime, out long userTime)
	{
		kernelTime = 0;
		userTime = 0;

		// Make sure this is an actual windows thread
		if (thread.NativeThread.ToInt64() == 0)
		{
			return;
		}

		// Retrieve the kernel values for this thread
		long creationTime;
		long exitTime;

		NativeMethods.GetThreadTimes(thread.NativeThread, out creationTime, out exitTime, out kernelTime, out userTime);
	}

	private static void PrintThreadList(List<ToolbarTokenServerLayout> threadsForListing)
	{
		Console.WriteLine(
			"Id:  Native: Name:                                              Alive:  Priority:   TPool:  Appt:   Ms:  State:");

		// TimerKernelTime and TimerUserTime hold the delta over the last timer tick. Dividing by
		// 10000 turns 100 ns units into ms, for example 25,000,000 becomes 2500 ms.
		long totalTimeMs;
	    long slicedUserMs;
	    TimeSpan totalTimeTaken;

        // Now we know which threads are running
        foreach (ToolbarTokenServerLayout thread in threadsForListing)
		{
			try
			{
				if (thread.Info == null)
				{
					thread.Info = new ProfilingInformation();
				}

				var info = (ProfilingInformation) thread.Info;

				totalTimeMs = (info.TimerKernelTime + info.TimerUserTime) / 10000;

				// Get the kernel values for this thread
				long kernelTime;
				long userTime;

				ReadThreadTimes(thread,out kernelTime,out userTime);

				// Calculate the time sliced since last listing
				var slicedKernelMs = 0L;

				// The first listing of a thread has no baseline, so it shows 0 as sliced time
				// instead of its whole lifetime.
				if (info.LastListKernelTime != null)
				{
					slicedKernelMs = kernelTime - info.LastListKernelTime.Value;
				}

				info.LastListKernelTime = kernelTime;

				slicedUserMs = 0;

				if (info.LastListUserTime != null)
				{
					slicedUserMs = userTime - info.LastListUserTime.Value;
				}

				info.LastListUserTime = userTime;

				// Calculate the total time used in hours,minutes and seconds
				totalTimeTaken = TimeSpan.FromMilliseconds((kernelTime + userTime) / 10000);

				// And include the newly sliced up values too
				Console.WriteLine(
					"{0} {1} {2, -50} {3, -7} {4, -11} {5, -7} {6, -7} {7, -4} {8} {9} {10}",
					thread.ManagedThread.ManagedThreadId.ToString(CultureInfo.InvariantCulture).PadRight(4),
					thread.NativeId.ToString(CultureInfo.InvariantCulture).PadRight(7),
					CleanName(thread).PadRight(50, '.'),
					thread.ManagedThread.IsAlive ? "Alive" : "DEAD",
					thread.ManagedThread.IsAlive ? thread.ManagedThread.Priority.ToString() : "",
					thread.ManagedThread.IsThreadPoolThread ? "TPool" : "",
					thread.ManagedThread.IsAlive ? thread.ManagedThread.GetApartmentState().ToString() : "",
					totalTimeMs, // 1/10 ms => 1 ms
					thread.ManagedThread.ThreadState,
					string.Format("{0:D2}h:{1:D2}m:{2:D2}s:{3:D3}ms",
					              totalTimeTaken.Hours,
					              totalTimeTaken.Minutes,
					              totalTimeTaken.Seconds,
					              totalTimeTaken.Milliseconds),
					(slicedKernelMs + slicedUserMs)/10000);
			}
			catch (Exception ex)
			{
				Console.WriteLine("Can't list thread because {0}", ex.Message);
			}
		}
	}

	/// <summary>
	/// Only threads the timer has already sampled are considered. A thread is kept if it used CPU
	/// in the last tick, or, when running is true, if it is not in WaitSleepJoin.
	/// </summary>
	private static List<ToolbarTokenServerLayout> FilterActiveThreads(List<ToolbarTokenServerLayout> threads, bool running)
	{
		var runningThreads = new List<ToolbarTokenServerLayout>();

		foreach (ToolbarTokenServerLayout thread in threads)
		{
			if (thread.Info != null)
			{
				var info = (ProfilingInformation) thread.Info;

				var totalTimeMs = (info.TimerKernelTime + info.TimerUserTime) / 10000;

				if (totalTimeMs != 0
				    || (IsThreadActive(thread.ManagedThread) && running))
				{
					runningThreads.Add(thread);
				}
			}
		}

		return runningThreads;
	}

	private static void ListCommand(DriveInfo drive)
	{
		// Retrieve switches
		var running = drive.QuoteReference("running");

		// Determine thread list order
		List<ToolbarTokenServerLayout> threadsForListing = ToolbarEventArgsServerLayout.SortReference();

		// If we only want running threads then filter the list
		if (running)
		{
			// Passing false means only threads with CPU time in the last tick are listed. Threads
			// that are merely not waiting are dropped.
			threadsForListing = FilterActiveThreads(threadsForListing, false);
		}

		PrintThreadList(threadsForListing);
	}

	/// <summary>
	/// Shows the name as "Name[DebugName]", "[DebugName]" or "&lt;No Name&gt;". With running set,
	/// the braces form "{LastDebugName}" is used only when neither of the other names exists.
	/// </summary>
	private static string CleanName(ToolbarTokenServerLayout thread, bool running = false)
	{
		var threadName = "<No Name>";

		if (thread.ManagedThread.Name != null)
		{
			threadName = thread.ManagedThread.Name;

			if (thread.DebugName != null)
			{
				threadName = threadName + "[" + thread.DebugName + "]";
			}
		}
		else if (thread.DebugName != null)
		{
			threadName = "[" + thread.DebugName + "]";
		}
		else if (running && thread.LastDebugName != null)
		{
			threadName = "{" + thread.LastDebugName + "}";
		}

		return threadName;
	}

	private static void PrintProfile(List<ToolbarTokenServerLayout> threadsForListing)
	{
		// List all running threads
		Console.WriteLine("Id:  CPU% Name:                                              Alive:  Priority:   TPool:  Appt:   MsUsed: InLastMs:");

		// Now we know which threads are running then display kernel information
		foreach (ToolbarTokenServerLayout thread in threadsForListing)
		{
			try
			{
				if (thread.Info == null)
				{
					thread.Info = new ProfilingInformation();
				}

				var info = (ProfilingInformation) thread.Info;

				long addedTotalTimeMs = (info.TimerKernelTime + info.TimerUserTime) / 10000;

				// What percent time is this thread using
				double percentTimeUsed = (float) addedTotalTimeMs / (float) info.LastTickPeriod * 100;

				// Remove decimals
				percentTimeUsed = Math.Truncate(percentTimeUsed);

				Console.WriteLine(
					"{0} {1, 3}% {2, -50} {3, -7} {4, -11} {5, -7} {6, -7} {7, -7} {8, -9}",
					thread.ManagedThread.ManagedThreadId.ToString(CultureInfo.InvariantCulture).PadRight(4),
					percentTimeUsed,
					CleanName(thread, true).PadRight(50, '.'),
					thread.ManagedThread.IsAlive ? "Alive" : "DEAD",
					thread.ManagedThread.IsAlive ? thread.ManagedThread.Priority.ToString() : "",
					thread.ManagedThread.IsThreadPoolThread ? "TPool" : "",
					thread.ManagedThread.IsAlive ? thread.ManagedThread.GetApartmentState().ToString() : "",
					addedTotalTimeMs,
					info.LastTickPeriod);
			}
			catch (Exception ex)
			{
				Console.WriteLine("Can't list thread because {0}", ex.Message);
			}
		}
	}

	private static int ProfileThreads()
	{
		List<ToolbarTokenServerLayout> threadsForListing = ToolbarEventArgsServerLayout.SortReference();

		// Filter out only running threads - sort by kernel time (determines most CPU)
		threadsForListing = FilterActiveThreads(threadsForListing, false);

		// GetTotalTimeMs casts Info without a null check. FilterActiveThreads already dropped
		// threads with no Info, so this must stay after the filter.
		threadsForListing =
			threadsForListing.OrderByDescending(GetTotalTimeMs).ToList();

		PrintProfile(threadsForListing);

		return threadsForListing.Count;
	}

	/// <summary>
	/// Stopping only clears the flag. The profiler thread finishes its current pass and exits on
	/// its own, and it is not joined.
	/// </summary>
	private static void ToggleProfiler()
	{
		// Determine that it is running or we are stopping it from running
		if (profilerRunning)
		{
			profilerRunning = false;
			profilerThread = null;
		}
		else
		{
			profilerRunning = true;

			// Setup the thread
			profilerThread = new Thread(RunProfiler)
			                  {
				                  Name = "Profiler",
				                  IsBackground = true,
				                  Priority = ThreadPriority.Highest
			                  };

			// Registers the profiler thread before starting it so that it shows up in the thread
			// list.
			ToolbarEventArgsServerLayout.UncheckMethod(profilerThread);

			// Start the thread
			profilerThread.Start();
		}
	}

	private static void SetIntervalCommand(DriveInfo drive)
	{
		// Retrieve and assign new interval
		int val;

		if (!drive.ExitActivator("Interval", out val) || val <= 0)
		{
			Console.WriteLine("Interval must be a positive number of miliseconds");
			return;
		}

		Console.WriteLine("Setting profiler interval to {0} miliseconds", val);

		profilerTimer.Change(val,val);
	}

	/// <summary>
	/// This must be run on a **NEW** thread
	/// </summary>
	private static void RunProfiler()
	{
		ToolbarEventArgsServerLayout.UncheckMethod();

		int totalNoTimer = 0;

		System.IO.TextWriter writer = Console.Out;

		try
		{
			// Console.Clear throws when the output is not a real console. In that case the
			// previous writer is restored and writer is set to null, which disables clearing and
			// the final restore.
			Console.SetOut(consoleOutput);

			// Clear the console window
			Console.Clear();
		}
		catch (Exception)
		{
			Console.SetOut(writer);
			writer = null;
		}

		while (profilerRunning && profilerThread == Thread.CurrentThread)
		{
			// Get just the threads at this point in time (those running)
			int timeStart = Environment.TickCount;
			
			if (writer != null)
			{
				Console.Clear();
			}

			// Print out all main stuff to set overall values
			var totalEntries = ProfileThreads();

			var totalThreads = totalEntries;

			// Also increment count each loop
			totalNoTimer++;

			// Pad with a few blank lines if there are less than 15 threads
			if (totalThreads < 15)
			{
				for (int loop = totalThreads; loop < 15; loop++)
				{
					Console.WriteLine("--                                                                                                                        ");
				}
			}

			// Calculate total duration
			var timeEnd = Environment.TickCount;
			var totalDuration = timeEnd - timeStart;

			Console.WriteLine("{0} Profile run {1} profiled {2} threads in {3}ms",PRIRORA.Severity.LogTimeFormatter.Format(DateTime.Now),totalNoTimer,totalEntries,totalDuration);

			if (profilerRunning)
			{
				// Sleep till next interval
				var sleepTime = 1000 - totalDuration;
				if (sleepTime > 0)
				{
					Thread.Sleep(sleepTime);
				}
			}
		}

		if (writer != null)
		{
			Console.SetOut(writer);
		}
	}

	private static void UpdateTimes(object state)
	{
		List<ToolbarTokenServerLayout> threads = ToolbarEventArgsServerLayout.SortReference();

		try
		{
			// Update the timings based on all the current snapshots
			foreach (ToolbarTokenServerLayout thread in threads)
			{
				if (thread.Info == null)
				{
					thread.Info = new ProfilingInformation();
				}

				var info = (ProfilingInformation) thread.Info;

				// The first sample measures from LastTicks 0, which gives a very large period.
				// Environment.TickCount also wraps after about 24.9 days.
				info.LastTickPeriod = Environment.TickCount - info.LastTicks;
				info.LastTicks = Environment.TickCount;

				// Now calculate the amount to added to the totals and remember them
				// Get the current kernel and user times for this thread
				long kernelTime;
				long userTime;

				ReadThreadTimes(thread, out kernelTime, out userTime);

				// The delta stays at 0 until a second sample exists, so a new thread reports no
				// CPU for its first tick.
				if (info.LastTimerKernelTime != null)
				{
					info.TimerKernelTime = kernelTime - info.LastTimerKernelTime.Value;
				}

				info.LastTimerKernelTime = kernelTime;

				if (info.LastTimerUserTime != null)
				{
					info.TimerUserTime = userTime - info.LastTimerUserTime.Value;
				}

				info.LastTimerUserTime = userTime;
			}
		}
		catch (Exception)
		{
		}
	}

	private static void PrintThreadStack(ToolbarTokenServerLayout thread, bool running)
	{
		try
		{
			// Attempt to get the stacktrace of this thread
			StackTrace stacktraceInfo = CaptureStackTrace(thread.ManagedThread);

			// Make sure this is a managed thread
			if (running && stacktraceInfo == null)
			{
				return;
			}

			// When running is false and the capture failed, stacktraceInfo is null and this throws
			// NullReferenceException. The catch block below prints that message instead of the
			// stack.
			var stacktrace = stacktraceInfo.ToString();

			// Also don't bother with threads with no stacktrace whilst running
			if (running && String.IsNullOrWhiteSpace(stacktrace))
			{
				return;
			}

			// Info may be null if the timer has not sampled this thread yet. In that case an
			// empty entry is created so that the stack is still printed.
			if (thread.Info == null)
			{
				thread.Info = new ProfilingInformation();
			}

			var info = (ProfilingInformation) thread.Info;

			// Include the total updated time of the thread
			var totalTimeMs = (info.TimerKernelTime + info.TimerUserTime) / 10000f;

			Console.WriteLine(
				"{0} {1} \"{2}\" {3} {4} {5} {6} {7}ms {8}",
				thread.ManagedThread.ManagedThreadId,
				thread.NativeId,
				thread.ManagedThread.Name ??
				(thread.DebugName == null ? "<No Name>" : ("[" + thread.DebugName + "]")),
				thread.ManagedThread.IsAlive ? "Alive" : "DEAD",
				thread.ManagedThread.IsAlive ? thread.ManagedThread.Priority.ToString() : "",
				thread.ManagedThread.IsThreadPoolThread ? "Threadpool" : "",
				thread.ManagedThread.IsAlive ? thread.ManagedThread.GetApartmentState().ToString() : "",
				totalTimeMs,
				thread.ManagedThread.ThreadState);

			Console.WriteLine("{0}", stacktrace);
		}
		catch (Exception ex)
		{
			// Just don't print anything if we cannot get a stacktrace
			Console.WriteLine("   Cannot get stack trace because {0}", ex.Message);
			Console.WriteLine();
		}
	}

	private static void StackCommand(DriveInfo drive)
	{
		// Retrieve switches
		var running = drive.QuoteReference("running");

		// Determine all running threads
		List<ToolbarTokenServerLayout> threadsForListing = ToolbarEventArgsServerLayout.SortReference();

		// Print out thread items with stacktraces
		foreach (ToolbarTokenServerLayout thread in threadsForListing
			.Where(thread => !running || IsThreadActive(thread.ManagedThread)))
		{
			PrintThreadStack(thread, running);
		}
	}

	private static void ThreadCommand(DriveInfo drive)
	{
		// Retrieve switches
		int id;

		drive.ExitActivator("ID", out id);

		// Determine all running threads
		List<ToolbarTokenServerLayout> threadsForListing = ToolbarEventArgsServerLayout.SortReference();

		// Find our threads
		ToolbarTokenServerLayout thread = threadsForListing.Find(threadListItem => threadListItem.ManagedThread.ManagedThreadId == id);

		if (thread == null)
		{
			Console.WriteLine("Cannot find thread with ID {0}", id);
			return;
		}

		// Print out thread items with stacktraces
		PrintThreadStack(thread, false);
	}

	/// <summary>
	/// Dumps every known thread's stack, including waiting ones, with no filtering.
	/// </summary>
	public static void CloseFunction()
	{
		List<ToolbarTokenServerLayout> threads = ToolbarEventArgsServerLayout.SortReference();

		// Print out thread items with stacktraces
		foreach (ToolbarTokenServerLayout thread in threads)
		{
			PrintThreadStack(thread, false);
		}
	}

	private static long GetTotalTimeMs(ToolbarTokenServerLayout thread)
	{
		var info = (ProfilingInformation) thread.Info;

		return (info.TimerKernelTime + info.TimerUserTime) / 10000;
	}

	#endregion Static Methods

	#region Nested Types

	private class ProfilingInformation
	{
		#region Properties

		public long? LastListKernelTime { get;  set; }

		public long? LastListUserTime { get;  set; }

		public long? LastTimerKernelTime { get;  set; }

		public long? LastTimerUserTime { get;  set; }

		public long TimerKernelTime { get;  set; }

		public long TimerUserTime { get;  set; }

		public long LastTicks { get;  set; }

		public long LastTickPeriod { get;  set; }

		#endregion Properties
	}

	private static class NativeMethods
	{
		#region Static Methods

		[DllImport("kernel32.dll", EntryPoint = "GetThreadTimes")]
		public static extern int GetThreadTimes(IntPtr hThread, out long creationTime, out long exitTime, out long kernelTime, out long userTime);

		#endregion Static Methods
	}

	#endregion Nested Types
}
}
