/*
 * Thread diagnostics for a command console: listing threads, dumping stack traces, a CPU profiler
 * and a stack-depth watcher. A timer set up by the static constructor samples each thread's kernel
 * and user time through GetThreadTimes and stores per-interval differences in a ThreadStats on the
 * thread entry, which listing, profiling and sorting then read. Another thread's stack is captured
 * by suspending that thread while a helper thread resumes it every 200 ms until it is told the
 * capture is done. The profiler and depth watcher run on background threads and stop when their
 * flag is cleared or when they are no longer the current worker.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using PRIRORA.CmdInterp;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.Diagnostics
{
	public static class ToolboxSet
	{
		/// <summary>
		/// Reporting limit for the depth watcher; restored on every stop.
		/// </summary>
		const int DefaultMaxDepth = 100;

		/// <summary>
		/// SetIntervalCommand changes its period, which also sets the window behind the profiler's
		/// CPU percentages.
		/// </summary>
		static readonly Timer profileTimer;

		static ToolboxSet()
		{
			maxDepth = DefaultMaxDepth;
			// First tick after one second, then every second.
			profileTimer = new Timer(TimerTick, null, 1000, 1000);

			// Captured before any later redirection so the profiler can write to the original
			// console.
			consoleOut = Console.Out;
		}

		/// <summary>
		/// Registers six commands; each ProjectHelper pairs a name and help text with its handler,
		/// and some add the option or argument that the handler reads back by the same key.
		/// </summary>
		public static void ProcessTeltanex()
		{
			var serializer = PRIRORA.UtilsLib.Singleton<ResourceList>.Instance.ViewConnection("Threadtest", "The Thread Tester.");

			// List
			serializer.ChangeAssembly(new ProjectHelper(
				"List",
				"List all known threads (-r for just running threads)",
				ListCommand,
				new VectorFactory('r', "running", "Show just running threads")));

			// Stack
			serializer.ChangeAssembly(new ProjectHelper(
				"Stack",
				"Stack dump to the terminal (-r for just running threads)",
				StackCommand,
				new VectorFactory('r', "running", "Show just running threads")));

			// Thread
			serializer.ChangeAssembly(new ProjectHelper(
				"Thread",
				"<ID> Show stacktrace for thread with the given ID",
				ThreadCommand,
				new TreeNodeList("ID", "ID of thread to stacktrace")));

			// Profile
			serializer.ChangeAssembly(new ProjectHelper("PROfile", "Start/stop a basic profiler", ProfileCommand));

			// DepthWatcher
			serializer.ChangeAssembly(new ProjectHelper(
				"DepthWatcher",
				"Start/stop stack depth watcher",
				DepthWatcherCommand,
				new TextFileInvoker("depth", "Max depth before we warn")));

			// Interval
			serializer.ChangeAssembly(new ProjectHelper(
				"SETinterval",
				"<milliseconds> Set the profiler interval",
				SetIntervalCommand,
				new TreeNodeList("Interval", "Interval between profiler runs")));
		}

		/// <summary>
		/// Returns null if StackTrace throws ThreadStateException. The helper must be running
		/// before Suspend so that the target is resumed every 200 ms if the capture stalls; the
		/// finally sets Done on every path to end the helper.
		/// </summary>
		private static StackTrace CaptureStackTrace(Thread thread)
		{
			var stm = new StackCaptureState();
			stm.Target = thread;
			stm.Ready = new ManualResetEventSlim(initialState: false);
			stm.Done = new ManualResetEventSlim(initialState: false);

			StackTrace st;

			try
			{
				var readyEvent = stm.Ready;

				new Thread(stm.KeepAlive).Start();

				// Wait for the sync thread to run and block
				readyEvent.Wait();

				stm.Target.Suspend();

				st = null;
				try
				{
					// Passing true requests file and line information where symbols exist.
					st = new StackTrace(stm.Target, true);
				} catch (ThreadStateException)
				{
					// no-op
				}

				try
				{
					// Throws ThreadStateException if the helper has already resumed the target.
					stm.Target.Resume();
				} catch (ThreadStateException)
				{
					// no-op
				}

				return st;
			} finally
			{
				stm.Done.Set();
			}
		}

		/// <summary>
		/// Only a set WaitSleepJoin bit means not running; suspended, stopped or unstarted threads
		/// count as running.
		/// </summary>
		private static bool IsRunning(Thread thread)
		{
			if ((thread.ThreadState & System.Threading.ThreadState.WaitSleepJoin) == System.Threading.ThreadState.WaitSleepJoin)
				return false;

			return true;
		}

		#region Thread stats

		// Helper class to wrap unmanaged GetThreadTimes call
		private static class NativeMethods
		{
			[DllImport("kernel32.dll")]
			public static extern int GetThreadTimes(IntPtr thread, out long creationTime, out long exitTime, out long kernelTime, out long userTime);
		}

		/// <summary>
		/// Cumulative times in 100-ns units, as GetThreadTimes reports them; both are zero when
		/// there is no native handle.
		/// </summary>
		private static void ReadThreadTimes(OptionsAttribute info, out long kernelTime, out long userTime)
		{
			kernelTime = 0;
			userTime = 0;

			// Sanity
			if ((Int64)info.NativeThread == 0)
				return;

			long unused;
			NativeMethods.GetThreadTimes((IntPtr)info.NativeThread, out unused, out unused, out kernelTime, out userTime);
		}

		/// <summary>
		/// Ms is CPU in the last timer interval, the hh:mm:ss value is lifetime CPU, and the last
		/// column is CPU since the previous List call. A failing thread only prints a message.
		/// </summary>
		private static void PrintThreadList(List<OptionsAttribute> threads)
		{
			Console.WriteLine("Id:  Native: Name:                                              Alive:  Priority:   TPool:  Appt:   Ms:  State:");

			long msCpu;
			long msUser;
			long msKernel;
			long deltaKernel;
			long deltaUser;
			TimeSpan ts;

			foreach (var ti in threads)
			{
				try
				{
					// Gives threads that TimerTick has not reached yet empty stats, so their timer
					// columns show 0.
					if (ti.Info == null)
						ti.Info = new ThreadStats();

					var stats = (ThreadStats)ti.Info;

					// 100-ns units divided by 10000 give ms, e.g. 3,000,000 units become 300 ms.
					msCpu = (stats.TimerKernelTime + stats.TimerUserTime) / 10000;
					ReadThreadTimes(ti, out msKernel, out msUser);

					// Stays 0 the first time a thread is listed, because no baseline exists yet.
					deltaKernel = 0;
					if (stats.LastListKernelTime != null)
						deltaKernel = msKernel - stats.LastListKernelTime.Value;

					stats.LastListKernelTime = msKernel;

					deltaUser = 0;
					if (stats.LastListUserTime != null)
						deltaUser = msUser - stats.LastListUserTime.Value;

					stats.LastListUserTime = msUser;

					// msKernel and msUser hold 100-ns units despite their names, e.g.
					// 36,000,000,000 become 3,600,000 ms, shown as 01h:00m:00s:000ms.
					ts = TimeSpan.FromMilliseconds((msKernel + msUser) / 10000);

					Console.WriteLine("{0} {1} {2, -50} {3, -7} {4, -11} {5, -7} {6, -7} {7, -4} {8} {9} {10}",
						ti.ManagedThread.ManagedThreadId.ToString(CultureInfo.InvariantCulture).PadRight(4),
						ti.NativeId.ToString(CultureInfo.InvariantCulture).PadRight(7),
						GetThreadName(ti, false).PadRight(50, '.'),
						ti.ManagedThread.IsAlive ? "Alive" : "DEAD",
						ti.ManagedThread.IsAlive ? ti.ManagedThread.Priority.ToString() : "",
						ti.ManagedThread.IsThreadPoolThread ? "TPool" : "",
						ti.ManagedThread.IsAlive ? ti.ManagedThread.GetApartmentState().ToString() : "",
						msCpu,
						ti.ManagedThread.ThreadState,
						string.Format("{0:D2}h:{1:D2}m:{2:D2}s:{3:D3}ms", ts.Hours, ts.Minutes, ts.Seconds, ts.Milliseconds),
						(deltaKernel + deltaUser) / 10000);
				} catch (Exception ex)
				{
					Console.WriteLine("Can't list thread because {0}", ex.Message);
				}
			}
		}

		/// <summary>
		/// Drops threads that TimerTick never stamped. Keeps those with CPU in the last interval,
		/// and non-waiting ones only when includeRunning is true, which neither caller passes.
		/// </summary>
		private static List<OptionsAttribute> GetRunningThreads(List<OptionsAttribute> threads, bool includeRunning)
		{
			var runningThread = new List<OptionsAttribute>();

			long msCpu;

			foreach (var ti in threads)
			{
				if (ti.Info == null)
					continue;

				var stats = (ThreadStats)ti.Info;
				msCpu = (stats.TimerKernelTime + stats.TimerUserTime) / 10000;
				if (msCpu != 0 || (IsRunning(ti.ManagedThread) && includeRunning != false))
				{
					runningThread.Add(ti);
				}
			}
			return runningThread;
		}

		#endregion

		#region List

		/// <summary>
		/// With the running flag, only threads with CPU in the last timer interval are listed.
		/// </summary>
		private static void ListCommand(StreamStack args)
		{
			// (-r) running only
			var fRunningOnly = args.HideActivity("running");

			var lst = DatabaseFactory.ToggleDevice();

			if (fRunningOnly)
				lst = GetRunningThreads(lst, false);

			PrintThreadList(lst);
		}

		/// <summary>
		/// Produces Name[Debug], Name or [Debug], then {LastDebugName} only if useLastDebugName is
		/// set, else &lt;No Name&gt;.
		/// </summary>
		private static string GetThreadName(OptionsAttribute info, bool useLastDebugName)
		{
			var name = "<No Name>";

			if (info.ManagedThread.Name != null)
			{
				name = info.ManagedThread.Name;
				if (info.DebugName != null)
				{
					name = name + "[" + info.DebugName + "]";
				}
			} else if (info.DebugName != null)
			{
				name = "[" + info.DebugName + "]";
			} else if (useLastDebugName == true && info.LastDebugName != null)
			{
				name = "{" + info.LastDebugName + "}";
			}

			return name;
		}
		#endregion

		#region Profile

		private static void PrintProfile(List<OptionsAttribute> threads)
		{
			Console.WriteLine("Id:  CPU% Name:                                              Alive:  Priority:   TPool:  Appt:   MsUsed: InLastMs:");

			long msCpu;
			double cpu;

			foreach (var ts in threads)
			{
				try
				{
					if (ts.Info == null)
						ts.Info = new ThreadStats();

					var stats = (ThreadStats)ts.Info;

					msCpu = (stats.TimerKernelTime + stats.TimerUserTime) / 10000;
					// CPU ms over the tick's wall ms, e.g. 250 / 1000 * 100 = 25%, then truncated;
					// a zero period gives infinity or NaN rather than an exception.
					cpu = msCpu / (float)stats.LastTickPeriod * 100;
					cpu = Math.Truncate(cpu);

					Console.WriteLine("{0} {1, 3}% {2, -50} {3, -7} {4, -11} {5, -7} {6, -7} {7, -7} {8, -9}",
						ts.ManagedThread.ManagedThreadId.ToString(CultureInfo.InvariantCulture).PadRight(4),
						cpu,
						GetThreadName(ts, true).PadRight(50, '.'),
						ts.ManagedThread.IsAlive ? "Alive" : "DEAD",
						ts.ManagedThread.IsAlive ? ts.ManagedThread.Priority.ToString() : "",
						ts.ManagedThread.IsThreadPoolThread ? "TPool" : "",
						ts.ManagedThread.IsAlive ? ts.ManagedThread.GetApartmentState().ToString() : "",
						msCpu,
						stats.LastTickPeriod);
				} catch (Exception ex)
				{
					Console.WriteLine("Can't list thread because {0}", ex.Message);
				}
			}
		}

		/// <summary>
		/// Returns the row count for ProfilerLoop's padding; every sorted entry has stats because
		/// GetRunningThreads dropped the rest.
		/// </summary>
		private static int RunProfile()
		{
			var runningThreads = DatabaseFactory.ToggleDevice();
			runningThreads = GetRunningThreads(runningThreads, false);
			runningThreads = runningThreads.OrderByDescending(GetCpuMs).ToList();

			PrintProfile(runningThreads);
			return runningThreads.Count;
		}

		/// <summary>
		/// Stopping clears the flag and the reference without joining, and the loop exits on its
		/// next check. A quick restart also retires the old loop, which is no longer
		/// profilerThread.
		/// </summary>
		private static void ProfileCommand()
		{
			if (profiling)
			{
				profiling = false;
				profilerThread = null;
			} else
			{
				profiling = true;

				profilerThread = new Thread(ProfilerLoop) {
					Name = "Profiler",
					IsBackground = true,
					Priority = ThreadPriority.Highest
				};

				DatabaseFactory.DetachPane(profilerThread);
				profilerThread.Start();
			}
		}

		private static void SetIntervalCommand(StreamStack args)
		{
			int interval;
			// Rejects the input when RegisterMenu returns false or the value is not positive.
			if (!args.RegisterMenu("Interval", out interval) || interval <= 0)
			{
				Console.WriteLine("Interval must be a positive number of miliseconds");
				return;
			}

			Console.WriteLine("Setting profiler interval to {0} miliseconds", interval);
			// Sets both the due time and the period, so the next tick is one interval away.
			profileTimer.Change(interval, interval);
		}

		// Redraws the profile once a second until profiling is switched off
		private static void ProfilerLoop()
		{
			DatabaseFactory.DetachPane();

			// If switching to the saved writer or clearing fails, previousOut is nulled, which
			// also turns off later Clear calls and the final restore.
			var previousOut = Console.Out;
			try
			{
				Console.SetOut(consoleOut);
				Console.Clear();
			} catch (Exception)
			{
				Console.SetOut(previousOut);
				previousOut = null;
			}

			var runs = 0;
			// The flag stops the loop; the thread check retires a loop that a restart has
			// replaced.
			while (profiling && profilerThread == Thread.CurrentThread)
			{
				var started = Environment.TickCount;

				if (previousOut != null)
					Console.Clear();

				var threadCount = RunProfile();
				runs++;

				// Pad the screen to a fixed number of lines
				for (var line = threadCount; line < 15; line++)
					Console.WriteLine("--                                                                                                                        ");

				var elapsed = Environment.TickCount - started;

				Console.WriteLine("{0} Profile run {1} profiled {2} threads in {3}ms",
					DriveConverter.DisposeMenu(DateTime.Now),
					runs,
					threadCount,
					elapsed);

				if (profiling)
				{
					// Keeps roughly a one-second cycle: a 120 ms run sleeps 880 ms, and a run over
					// 1000 ms does not sleep.
					var wait = 1000 - elapsed;
					if (wait > 0)
						Thread.Sleep(wait);
				}
			}

			if (previousOut != null)
				Console.SetOut(previousOut);
		}

		#endregion

		#region Thread Depth

		/// <summary>
		/// Stopping clears every PrintedDepthStack so that a later start reports again. Starting
		/// uses a new limit only if the depth option is present and parses.
		/// </summary>
		private static void DepthWatcherCommand(StreamStack args)
		{
			if (watchingDepth)
			{
				Console.WriteLine("Stop Depth Watcher");
				watchingDepth = false;
				depthWatcherThread = null;
				maxDepth = DefaultMaxDepth;

				foreach (var ti in DatabaseFactory.ToggleDevice())
				{
					var itemInfo = ti.Info;
					if (itemInfo != null)
						((ThreadStats)itemInfo).PrintedDepthStack = false;
				}
			} else
			{
				int val;
				if (args.HideActivity("depth") && args.RegisterMenu("depth", out val))
				{
					maxDepth = val;
				}

				Console.WriteLine("Start Depth Watcher with max frames set to {0}", maxDepth);

				watchingDepth = true;
				depthWatcherThread = new Thread(DepthWatcherLoop) {
					Name = "Depth Watcher",
					IsBackground = true,
					Priority = ThreadPriority.Highest
				};

				DatabaseFactory.DetachPane(depthWatcherThread);
				depthWatcherThread.Start();
			}
		}

		// Depth watcher just monitors how deep the stack gets
		private static void DepthWatcherLoop()
		{
			DatabaseFactory.DetachPane();

			// Sweeps all threads back to back without pausing, and exits the same way as
			// ProfilerLoop.
			while (watchingDepth && depthWatcherThread == Thread.CurrentThread)
			{
				var lst = DatabaseFactory.ToggleDevice();

				foreach (var ti in lst)
				{
					try
					{
						var stm = new DepthCaptureState();
						stm.Target = ti.ManagedThread;
						stm.Ready = new ManualResetEventSlim(initialState: false);
						stm.Done = new ManualResetEventSlim(initialState: false);

						var fLaunchedSyncThread = false;

						try
						{
							// First see if it's running
							if (stm.Target.IsAlive)
							{
								// Ensures Resume is called only on a thread that this pass
								// suspended.
								fLaunchedSyncThread = true;

								new Thread(stm.KeepAlive).Start();
								
								// Wait for the sync thread to run and block
								stm.Ready.Wait();

								stm.Target.Suspend();
							}

							try
							{
								var stack = new StackTrace(stm.Target, true);
								var snde = stack.FrameCount;

								if (snde > maxDepth)
								{
									// Only print once
									if (ti.Info == null)
										ti.Info = new ThreadStats();

									var stats = (ThreadStats)ti.Info;

									// Prints each deep thread once until the watcher is stopped.
									if (!stats.PrintedDepthStack)
									{
										Console.WriteLine("Stack depth for thread has exeeded {0} frames.", maxDepth);
										PrintThreadHeader(ti);

										Console.WriteLine(stack.ToString());
										stats.PrintedDepthStack = true;
									}
								}
							} catch (ThreadStateException)
							{
							}

							try
							{
								if (fLaunchedSyncThread)
									stm.Target.Resume();
							} catch (ThreadStateException)
							{
							}
						} finally
						{
							// Set even when no helper was started, as happens for a dead target.
							stm.Done.Set();
						}
					} catch (Exception ex)
					{
						Console.WriteLine("Got {0}", ex);
					}
				}
			}
		}

		/// <summary>
		/// LastTickPeriod is the wall ms between stamps, and TimerKernelTime and TimerUserTime
		/// become CPU since the previous tick. On a thread's first tick the period is the whole
		/// TickCount and the CPU deltas stay 0.
		/// </summary>
		private static void TimerTick(object state)
		{
			// Get the current state of threads and store CPU for all living
			var lst = DatabaseFactory.ToggleDevice();

			// Exceptions are swallowed because one escaping a timer callback would be unhandled on
			// a thread-pool thread and end the process.
			try
			{
				long msKernel;
				long msUser;

				foreach (var ti in lst)
				{
					if (ti.Info == null)
						ti.Info = new ThreadStats();

					var stats = (ThreadStats)ti.Info;

					stats.LastTickPeriod = Environment.TickCount - stats.LastTicks;
					stats.LastTicks = Environment.TickCount;

					ReadThreadTimes(ti, out msKernel, out msUser);

					if (stats.LastTimerKernelTime != null)
						stats.TimerKernelTime = msKernel - stats.LastTimerKernelTime.Value;

					stats.LastTimerKernelTime = msKernel;
					if (stats.LastTimerUserTime != null)
						stats.TimerUserTime = msUser - stats.LastTimerUserTime.Value;

					stats.LastTimerUserTime = msUser;
				}
			} catch (Exception)
			{
			}
		}
		#endregion

		#region Stack trace

		/// <summary>
		/// Requires info.Info to hold a ThreadStats; float division keeps fractions, e.g. 15,000
		/// units print as 1.5ms.
		/// </summary>
		private static void PrintThreadHeader(OptionsAttribute info)
		{
			var stats = (ThreadStats)info.Info;
			var msCpu = (stats.TimerKernelTime + stats.TimerUserTime) / 10000f;

			Console.WriteLine("{0} {1} \"{2}\" {3} {4} {5} {6} {7}ms {8}",
				info.ManagedThread.ManagedThreadId,
				info.NativeId,
				info.ManagedThread.Name ?? (info.DebugName == null ? "<No Name>" : "[" + info.DebugName + "]"),
				info.ManagedThread.IsAlive ? "Alive" : "DEAD",
				info.ManagedThread.IsAlive ? info.ManagedThread.Priority.ToString() : "",
				info.ManagedThread.IsThreadPoolThread ? "Threadpool" : "",
				info.ManagedThread.IsAlive ? info.ManagedThread.GetApartmentState().ToString() : "",
				msCpu,
				info.ManagedThread.ThreadState);
		}

		/// <summary>
		/// With skipEmpty set, a null or blank trace prints nothing; otherwise a null trace throws
		/// on ToString and the catch prints the reason.
		/// </summary>
		private static void PrintStackTrace(OptionsAttribute info, bool skipEmpty)
		{
			try
			{
				StackTrace st = CaptureStackTrace(info.ManagedThread);
				if (skipEmpty == true && st == null)
				return;

				var str = st.ToString();
				if (skipEmpty == true && string.IsNullOrWhiteSpace(str))
					return;

				PrintThreadHeader(info);

				Console.WriteLine("{0}", str);
			} catch (Exception ex)
			{
				Console.WriteLine("   Cannot get stack trace because {0}", ex.Message);
				Console.WriteLine();
			}
		}

		private static void StackCommand(StreamStack args)
		{
			var onlyRunning = args.HideActivity("running");

			var lst = DatabaseFactory.ToggleDevice();
			foreach (var ti in lst)
			{
				// With the running flag, waiting threads and traces that cannot be captured are
				// skipped silently.
				if (!onlyRunning || IsRunning(ti.ManagedThread))
					PrintStackTrace(ti, onlyRunning);
			}
		}

		/// <summary>
		/// Holds the ID so that Matches can serve as the List.Find predicate.
		/// </summary>
		private sealed class ThreadIdMatcher
		{
			public int Id;
			public bool Matches(OptionsAttribute info)
			{
				return info.ManagedThread.ManagedThreadId == this.Id;
			}
		}

		private static void ThreadCommand(StreamStack args)
		{
			var ourInfo = new ThreadIdMatcher();

			args.RegisterMenu("ID", out ourInfo.Id);
			var lst = DatabaseFactory.ToggleDevice();
			var ti = lst.Find(ourInfo.Matches);

			if (ti == null)
			{
				Console.WriteLine("Cannot find thread with ID {0}", ourInfo.Id);
				return;
			}

			PrintStackTrace(ti, false);
		}

		#endregion

		#region Other commands

		// Helper method to visit each thread and dump its stack
		public static void ReplaceConnection()
		{
			// Uses skipEmpty false, so threads whose trace cannot be captured get an error line.
			var lst = DatabaseFactory.ToggleDevice();
			foreach (var ti in lst)
			{
				PrintStackTrace(ti, false);
			}
		}

		/// <summary>
		/// Ready tells the capturer that the helper is running; Done tells the helper to stop
		/// resuming the target.
		/// </summary>
		private sealed class StackCaptureState
		{
			public ManualResetEventSlim Ready;
			public ManualResetEventSlim Done;
			public Thread Target;


			public void KeepAlive()
			{
				Ready.Set();

				// Block this thread until the stack has been captured 
				// (or until main thread has resumed)
				while (!Done.Wait(200))
				{
					// Resume main thread until the stack has been captured
					try
					{
						Target.Resume();
					} catch (Exception)
					{
						// no-op
					}
				}
			}
		}

		/// <summary>
		/// Same handshake as StackCaptureState, used for each thread by the depth watcher.
		/// </summary>
		private sealed class DepthCaptureState
		{
			public Thread Target;
			public ManualResetEventSlim Ready;
			public ManualResetEventSlim Done;


			public void KeepAlive()
			{
				// Notify main thread that this thread is up and running

				Ready.Set();

				// Block this thread until the stack has been captured 
				// (or until main thread has resumed)
				while (!Done.Wait(200))
				{
					// Resume main thread until the stack has been captured
					try
					{
						Target.Resume();
					} catch (Exception)
					{
						// no-op
					}
				}
			}
		}

		// Helper method to sort threads by num cpu ticks
		private static long GetCpuMs(OptionsAttribute info)
		{
			// Casts without a null check, relying on callers to pass only threads that TimerTick
			// has stamped.
			var stats = (ThreadStats)info.Info;
			return (stats.TimerKernelTime + stats.TimerUserTime) / 10000;
		}

		#endregion

		#region Fields
		/// <summary>
		/// Each loop compares itself with these to detect that it has been replaced or stopped.
		/// </summary>
		private static Thread profilerThread;
		private static Thread depthWatcherThread;
		private static bool profiling;
		private static bool watchingDepth;

		private static int maxDepth;

		// information on a thread
		private sealed class ThreadStats
		{
			/// <summary>
			/// Baselines from the previous List call; null until the thread is first listed.
			/// </summary>
			public long? LastListKernelTime { get; set; }

			public long? LastListUserTime { get; set; }

			/// <summary>
			/// Baselines from the previous tick; null until the first tick.
			/// </summary>
			public long? LastTimerKernelTime { get; set; }

			public long? LastTimerUserTime { get; set; }

			/// <summary>
			/// CPU used in the last timer interval, in 100-ns units.
			/// </summary>
			public long TimerKernelTime { get; set; }

			public long TimerUserTime { get; set; }

			public long LastTicks { get; set; }

			public long LastTickPeriod { get; set; }

			/// <summary>
			/// Cleared for every thread when the depth watcher stops.
			/// </summary>
			public bool PrintedDepthStack { get; set; }
		}
		private static readonly TextWriter consoleOut;
		#endregion
	}
}
