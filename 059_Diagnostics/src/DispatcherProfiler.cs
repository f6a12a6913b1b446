/*
 * Profiles one WPF Dispatcher by subscribing to its hooks and forwarding each posted, aborted,
 * completed or priority-changed operation to an OperationsTracker. A static registry allows at
 * most one profiler per Dispatcher: the constructor adds the instance and Dispose removes it.
 * Start attaches the hooks and Stop detaches them. A volatile isTracing flag lets the handlers
 * skip events while tracing is paused, such as during Reset. Completed operations that the tracker
 * recognises are also passed to the statistics object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using System.Diagnostics;

using PRIRORA.Severity;

namespace PRIRORA.Diagnostics
{
	public class DispatcherProfiler : IDisposable, TemplateOptions
	{
		public const uint DefaultInterval = 250;
		private static readonly SeverityTraceSource Tracer = new SeverityTraceSource("DispatcherProfiler", traceEntryExit: true);
		/// <summary>
		/// Registry of live profilers keyed by Dispatcher; every access takes a lock on this
		/// dictionary, because profilers can be created and disposed from different threads.
		/// </summary>
		private static readonly Dictionary<Dispatcher, DispatcherProfiler> Profilers = new Dictionary<Dispatcher, DispatcherProfiler>();

		/// <summary>
		/// Sorted by numeric enum value, so the lowest priority comes first.
		/// </summary>
		private static readonly DispatcherPriority[] OrderedPriorities =
			(from DispatcherPriority priority in Enum.GetValues(typeof(DispatcherPriority))
			 orderby priority
			 select priority).ToArray();
		public static IEnumerable<DispatcherPriority> Priorities => OrderedPriorities;

		public static DispatcherProfiler Current
		{
			get
			{
				lock (Profilers)
				{
					return Profilers.TryGetValue(Dispatcher.CurrentDispatcher, out var value) ? value : null;
				}
			}
		}

		public DispatcherProfiler() : this(Dispatcher.CurrentDispatcher)
		{
		}

		/// <summary>
		/// The instance is registered before its fields are set, and the dictionary lock makes the
		/// duplicate check and the insert one atomic step.
		/// </summary>
		public DispatcherProfiler(Dispatcher dispatcher, uint interval = 250u)
		{
			lock (Profilers)
			{
				if (Profilers.ContainsKey(dispatcher))
				{
					throw new ArgumentException("A profiler has already been attached to the provided Dispatcher", "dispatcher");
				}
				Profilers[dispatcher] = this;
			}
			targetDispatcher = dispatcher;
			statistics = new OutlineEventArgs(interval);
			LastResetTime = DateTime.Now;
			sampler = new MethodResolver(this);
		}

		/// <summary>
		/// The dictionary lock is released before MonitorCaller runs, so adding the monitor does
		/// not happen while the registry is held.
		/// </summary>
		public static bool MonitorCallerOnCurrentDispatcher()
		{
			if (!Dispatcher.CurrentDispatcher.CheckAccess())
			{
				return false;
			}
			DispatcherProfiler value;
			lock (Profilers)
			{
				if (!Profilers.TryGetValue(Dispatcher.CurrentDispatcher, out value))
				{
					return false;
				}
			}
			return value.MonitorCaller();
		}

		/// <summary>
		/// Holds the sampling interval (exposed as Interval) and receives completed-operation data
		/// from OnOperationCompleted.
		/// </summary>
		private readonly OutlineEventArgs statistics;
		private readonly OperationsTracker tracker = new OperationsTracker();
		private readonly MethodResolver sampler;
		private readonly Dispatcher targetDispatcher;
		public Dispatcher TargetDispatcher => targetDispatcher;

		internal OutlineEventArgs Statistics => statistics;
		internal OperationsTracker Tracker => tracker;
		internal MethodResolver Sampler => sampler;
		public uint Interval
		{
			get
			{
				return statistics.QuoteReference;
			}
			set
			{
				statistics.QuoteReference = value;
			}
		}

		/// <summary>
		/// Volatile because the hook handlers read it while Start, Stop and Reset change it.
		/// </summary>
		private volatile bool isTracing;
		private bool isRunning;
		private bool hasRunSinceReset;
		private DateTime? lastStartTime;
		private DateTime? lastStopTime;
		private DateTime lastResetTime;

		public bool IsRunning
		{
			get
			{
				return isRunning;
			}
			private set
			{
				isRunning = value;
			}
		}

		public bool HasStarted => LastStartTime.HasValue;

		public bool HasRunSinceReset
		{
			get
			{
				return hasRunSinceReset;
			}
			private set
			{
				hasRunSinceReset = value;
			}
		}

		public DateTime? LastStartTime
		{
			get
			{
				return lastStartTime;
			}
			private set
			{
				lastStartTime = value;
			}
		}

		public DateTime? LastStopTime
		{
			get
			{
				return lastStopTime;
			}
			private set
			{
				lastStopTime = value;
			}
		}

		public DateTime LastResetTime
		{
			get
			{
				return lastResetTime;
			}
			private set
			{
				lastResetTime = value;
			}
		}

		/// <summary>
		/// When stopped, this is stop time minus start time; while running it is now minus start
		/// time. For example, a profiler started and stopped 5 s later reports 5 s, and it is null
		/// if Start was never called.
		/// </summary>
		public TimeSpan? RunningTime
		{
			get
			{
				DateTime? dateTime = LastStartTime;
				if (!dateTime.HasValue)
				{
					return null;
				}
				DateTime? dateTime2 = LastStopTime;
				return (dateTime2.HasValue ? dateTime2.GetValueOrDefault() : DateTime.Now) - dateTime.Value;
			}
		}

		public TimeSpan? TimeSinceReset => DateTime.Now - LastResetTime;

		/// <summary>
		/// Returns false if already running, so the hooks are never attached twice. LastStopTime is
		/// cleared so that RunningTime measures up to now. Tracing is enabled only after the hooks
		/// are attached.
		/// </summary>
		public bool Start()
		{
			if (IsRunning)
			{
				return false;
			}
			LastStartTime = DateTime.Now;
			LastStopTime = null;
			IsRunning = true;
			HasRunSinceReset = true;
			AttachHooks();
			isTracing = true;
			Statistics.GenerateDockingPane();
			return true;
		}

		/// <summary>
		/// Tracing is disabled before the hooks are detached, so late events are ignored.
		/// LastStartTime is kept, so HasStarted stays true.
		/// </summary>
		public bool Stop()
		{
			if (!IsRunning)
			{
				return false;
			}
			isTracing = false;
			DetachHooks();
			LastStopTime = DateTime.Now;
			IsRunning = false;
			return true;
		}

		/// <summary>
		/// Pauses tracing while the tracker and statistics are cleared, so the handlers do not
		/// record into half-cleared state. Tracing resumes only if the profiler is still running.
		/// </summary>
		public void Reset()
		{
			if (IsRunning)
			{
				isTracing = false;
			}
			Tracker.Reset();
			Statistics.ExitActivator();
			LastResetTime = DateTime.Now;
			if (IsRunning)
			{
				isTracing = true;
			}
			else
			{
				HasRunSinceReset = false;
			}
		}

		/// <summary>
		/// Returns false when no caller frame is found, or when a monitor with an equal caller
		/// string already exists.
		/// </summary>
		public bool MonitorCaller()
		{
			StackFrame callerFrame = Form.SearchPartition();
			if (callerFrame == null)
			{
				return false;
			}
			string caller = AspectStream.PrintStub(callerFrame);
			return tracker.Monitors.Add(caller);
		}

		private void AttachHooks()
		{
			DispatcherHooks hooks = TargetDispatcher.Hooks;
			hooks.DispatcherInactive += OnDispatcherInactive;
			hooks.OperationPosted += OnOperationPosted;
			hooks.OperationAborted += OnOperationAborted;
			hooks.OperationCompleted += OnOperationCompleted;
			hooks.OperationPriorityChanged += OnOperationPriorityChanged;
		}

		/// <summary>
		/// Must remove exactly the handlers that AttachHooks added.
		/// </summary>
		private void DetachHooks()
		{
			DispatcherHooks hooks = TargetDispatcher.Hooks;
			hooks.DispatcherInactive -= OnDispatcherInactive;
			hooks.OperationPosted -= OnOperationPosted;
			hooks.OperationAborted -= OnOperationAborted;
			hooks.OperationCompleted -= OnOperationCompleted;
			hooks.OperationPriorityChanged -= OnOperationPriorityChanged;
		}

		private void OnDispatcherInactive(object sender, EventArgs e)
		{
			if (isTracing)
			{
				Tracer.TraceEvent(TraceEventType.Verbose, 0, "Inactive");
			}
		}
		
		private void OnOperationPosted(object sender, DispatcherHookEventArgs e)
		{
			if (!isTracing)
			{
				return;
			}
			tracker.OperationPosted(e.Operation);
		}
		
		private void OnOperationAborted(object sender, DispatcherHookEventArgs e)
		{
			if (!isTracing)
			{
				return;
			}
			tracker.OperationAborted(e.Operation);
		}
		
		private void OnOperationCompleted(object sender, DispatcherHookEventArgs e)
		{
			if (!isTracing)
			{
				return;
			}
			// Returns null for operations the tracker never stored, such as ones posted before
			// Start or before the last Reset.
			PackageFactory packageFactory = tracker.OperationCompleted(e.Operation);
			if (packageFactory != null)
			{
				statistics.SortReference(packageFactory.SortReference);
			}
		}
		
		private void OnOperationPriorityChanged(object sender, DispatcherHookEventArgs e)
		{
			if (!isTracing)
			{
				return;
			}
			tracker.OperationPriorityChanged(e.Operation);
		}

		~DispatcherProfiler()
		{
			Dispose(disposing: false);
		}
		public void Dispose()
		{
			Dispose(disposing: true);
			GC.SuppressFinalize(this);
		}
		/// <summary>
		/// The finalizer path does nothing. Disposing stops the profiler, unregisters it so a new
		/// profiler can attach to the same Dispatcher, and disposes the sampler.
		/// </summary>
		private void Dispose(bool disposing)
		{
			if (!disposing)
			{
				return;
			}
			Stop();
			lock (Profilers)
			{
				Profilers.Remove(targetDispatcher);
			}
			sampler.Dispose();
		}
	}
}
