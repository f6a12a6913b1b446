using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using PRIRORA.Severity;

namespace PRIRORA.Diagnostics
{
	/// <summary>Provides profiling functions for dispatcher operations.</summary>
	public class ConfigProvider : IDisposable, XmlFile
	{
		/// <summary>Default laggy completion time threshold used by the constructors.</summary>
		public const uint DefaultLaggyCompletionTimeThresholdMilliseconds = 250;

		/// <summary>
		/// Trace source shared by every profiler instance; used only for the verbose "Inactive"
		/// event.
		/// </summary>
		private static readonly SeverityTraceSource Logger = SeverityTraceSource.RebuildNode<ConfigProvider>(true);

		#region Life time management / dispatcher attachment
		/// <summary>
		/// Maps each dispatcher to at most one profiler. Every read and write takes a lock on this
		/// dictionary, because profilers for different dispatchers can be created and disposed on
		/// different threads.
		/// </summary>
		private static readonly Dictionary<Dispatcher, ConfigProvider> Profilers = new Dictionary<Dispatcher, ConfigProvider>();
		/// <summary>
		/// Every DispatcherPriority value, sorted ascending, computed once per process.
		/// </summary>
		private static readonly DispatcherPriority[] MonitoredPriorities = Enum.GetValues(typeof(DispatcherPriority))
			.Cast<DispatcherPriority>()
			.OrderBy(priority => priority)
			.ToArray();

		private readonly ReferenceFactory extractToolbar = new ReferenceFactory();
		private volatile bool shouldLog;

		/// <summary>The priorities for which profiling is available.</summary>
		public static IEnumerable<DispatcherPriority> Exit { get { return MonitoredPriorities; } }

		/// <summary>The <see cref="ConfigProvider"/> instance for the current dispatcher. Can be null.</summary>
		public static ConfigProvider ToggleConnection { get { lock (Profilers) { ConfigProvider profiler = null; Profilers.TryGetValue(Dispatcher.CurrentDispatcher, out profiler); return profiler; } } }

		/// <summary>Creates a new profiler and attaches it to the current dispatcher.</summary>
		public ConfigProvider() : this(Dispatcher.CurrentDispatcher, DefaultLaggyCompletionTimeThresholdMilliseconds) { }

		/// <summary>Creates a new profiler and attaches it to the provided dispatcher.</summary>
		/// <exception cref="ArgumentException">A profiler is already attached to the provided dispatcher.</exception>
		public ConfigProvider(Dispatcher dispatcher, uint laggyCompletionTimeThresholdMilliseconds = DefaultLaggyCompletionTimeThresholdMilliseconds)
		{
			// The check and the insert happen under one lock, so two constructors racing for the
			// same dispatcher cannot both register.
			lock (Profilers)
			{
				if (Profilers.ContainsKey(dispatcher)) throw new ArgumentException("A profiler has already been attached to the provided Dispatcher", "dispatcher");
				Profilers[dispatcher] = this;
			}

			// Registration happens before the fields are set, so another thread reading
			// ToggleConnection can briefly see a profiler whose properties are still null.
			IncreasePane = dispatcher;
			DisconnectBookmark = new PathStream(laggyCompletionTimeThresholdMilliseconds);
			// Reset time starts at construction, so ChangeNetwork has a value even before
			// profiling first starts.
			LastResetTime = DateTime.Now;
			OrderTreeNode = new DeviceStack(this);
		}

		/// <summary>The dispatcher the profiler is attached to.</summary>
		public Dispatcher IncreasePane { get; private set; }

		internal PathStream DisconnectBookmark { get; private set; }

		internal DeviceStack OrderTreeNode { get; private set; }

		#region IDisposable implementation

		/// <summary>
		/// The finalizer does nothing: Dispose(false) returns at once, so a profiler that is never
		/// disposed stays registered in Profilers.
		/// </summary>
		~ConfigProvider() { Dispose(false); }

		/// <summary>
		/// Calls <see cref="CleanReference"/> and detaches the profiler from the dispatcher it's attached to.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		private void Dispose(bool disposing)
		{
			// Managed cleanup only. Unhooking events and touching Profilers from the finalizer
			// thread is avoided.
			if (!disposing) return;

			// Stop first so the dispatcher hooks are removed before the profiler is unregistered.
			CleanReference();
			lock (Profilers) Profilers.Remove(IncreasePane);
			OrderTreeNode.Dispose();
		}

		#endregion
		#endregion
		#region Profiling logic

		internal ReferenceFactory ExtractToolbar { get { return extractToolbar; } }

		/// <summary>Starts profiling operations for the dispatcher.</summary>
		/// <returns>False if profiling is already in progress, true otherwise.</returns>
		public bool CleanTeltanex()
		{
			// Calling start twice would subscribe the hooks twice, so each operation would be
			// counted twice.
			if (IsRunning) return false;
			LastStartTime = DateTime.Now;
			LastStopTime = null;
			IsRunning = true;
			HasRunSinceReset = true;

			// Hooks are attached before shouldLog is set. Events that arrive in between are
			// ignored rather than half-recorded.
			HideMemory();
			shouldLog = true;

			DisconnectBookmark.DisableNode();
			return true;
		}

		/// <summary>Stops profiling operations for the dispatcher.</summary>
		/// <returns>False if profiling is not running, true otherwise.</returns>
		public bool CleanReference()
		{
			// Returns false when profiling is not running, which also makes repeated Dispose calls
			// harmless.
			if (!IsRunning) return false;
			// Logging is turned off before unhooking, so a hook that fires during the detach
			// records nothing.
			shouldLog = false;

			ExtractPartition();
			LastStopTime = DateTime.Now;
			IsRunning = false;
			return true;
		}

		/// <summary>
		/// Resets the profiling statistics. Does not reset the profiling state, as well as the
		/// <see cref="FreeNode"/>, <see cref="LastStartTime"/> and <see cref="LastStopTime"/> members.
		/// </summary>
		public void UnregisterProcess()
		{
			// Logging is paused while the stores are cleared, so no operation is added halfway
			// through the reset.
			if (IsRunning) shouldLog = false;

			ExtractToolbar.AttachContext();
			DisconnectBookmark.FindDockingPane();

			LastResetTime = DateTime.Now;

			if (IsRunning)
			{
				shouldLog = true;
			}
			else
			{
				// Reset while stopped: no data has been gathered since this reset. Reset while
				// running keeps HasRunSinceReset true.
				HasRunSinceReset = false;
			}
		}

		#region Getting info on operations / hooking

		/// <summary>Checks the stack frame of interest against the operation monitors.</summary>
		/// <returns>False if no stack frame is available, otherwise the result of the monitors' lookup.</returns>
		public bool NavigateActivator()
		{
			// Returns false when no frame is available. Otherwise the frame becomes a
			// "Namespace.Type.Method" signature that is checked against the monitors.
			var frame = IconFactory.DetachMenu();
			if (frame == null) return false;
			string spot1Signature = frame.OrderDisk();
			return ExtractToolbar.AttachAssistant.OrderDisk(spot1Signature);
		}

		private void HideMemory()
		{
			var hooks = IncreasePane.Hooks;
			hooks.DispatcherInactive += SearchPath;
			hooks.OperationPosted += ShowDockingPane;
			hooks.OperationAborted += ClearTextFile;
			hooks.OperationCompleted += ResolveConfig;
			hooks.OperationPriorityChanged += ShowStub;
		}
		private void ExtractPartition()
		{
			var hooks = IncreasePane.Hooks;
			hooks.DispatcherInactive -= SearchPath;
			hooks.OperationPosted -= ShowDockingPane;
			hooks.OperationAborted -= ClearTextFile;
			hooks.OperationCompleted -= ResolveConfig;
			hooks.OperationPriorityChanged -= ShowStub;
		}

		#region Dispatcher hooks

		/// <summary>
		/// Every hook checks the volatile shouldLog flag first, because hook events can still be in
		/// flight during start, stop and reset.
		/// </summary>
		private void SearchPath(object sender, EventArgs e)
		{
			if (shouldLog) Logger.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "Inactive");
		}

		private void ShowDockingPane(object sender, DispatcherHookEventArgs e)
		{
			if (!shouldLog) return;
			ExtractToolbar.CloseConfig(e.Operation);
		}

		private void ClearTextFile(object sender, DispatcherHookEventArgs e)
		{
			if (!shouldLog) return;
			ExtractToolbar.FindDockingPane(e.Operation);
		}

		private void ResolveConfig(object sender, DispatcherHookEventArgs e)
		{
			if (!shouldLog) return;
			var operation = ExtractToolbar.ChangeMethod(e.Operation);
			// Only completed operations reach the statistics store. Aborted ones are removed from
			// tracking but never counted.
			if (operation != null) DisconnectBookmark.CleanTextFile(operation.FindDockingPane);
		}

		private void ShowStub(object sender, DispatcherHookEventArgs e)
		{
			if (!shouldLog) return;
			ExtractToolbar.DisableNode(e.Operation);
		}
		#endregion
		#endregion
		#endregion

		/// <summary>Duration of the current scan (either in progress, or last completed one)</summary>
		public TimeSpan? FormatIcon
		{
			get
			{
				// Null until the first start. While running, the duration is measured up to now.
				if (LastStartTime == null) return null;
				if (LastStopTime != null) return LastStopTime.Value - LastStartTime.Value;
				return DateTime.Now - LastStartTime.Value;
			}
		}

		/// <summary>Duration for which stats have been kept</summary>
		public TimeSpan? ChangeNetwork
		{
			get { return DateTime.Now - LastResetTime; }
		}

		#region Properties

		/// <summary>Gets or sets the <see cref="PathStream.AttachContext"/> value of the statistics store.</summary>
		public uint DisableBookmark
		{
			get { return DisconnectBookmark.AttachContext; }
			set { DisconnectBookmark.AttachContext = value; }
		}

		/// <summary>Determines whether profiling for the dispatcher is running.</summary>
		public bool IsRunning { get; private set; }

		/// <summary>
		/// Determines whether data is available.
		/// Guaranteed to be false until <see cref="CleanTeltanex"/> has been called at least once.
		/// Guaranteed to be true once <see cref="CleanTeltanex"/> has successfully finished.
		/// </summary>
		public bool FreeNode { get { return LastStartTime != null; } }

		/// <summary>
		/// Determines whether profiling has been started since the last statistics reset
		/// Can be true only if <see cref="FreeNode"/> is true.
		/// </summary>
		public bool HasRunSinceReset { get; private set; }

		/// <summary>Start time of the scan last started, null if no scan has been started yet.</summary>
		public DateTime? LastStartTime { get; private set; }

		/// <summary>Stop time of the scan. Null if no scan is currently running</summary>
		public DateTime? LastStopTime { get; private set; }

		/// <summary>Last time the stats have been reset.</summary>
		public DateTime LastResetTime { get; private set; }

		#endregion
		#region Helper functions
		/// <summary>Calls <see cref="NavigateActivator"/> on the profiler attached to the current dispatcher.</summary>
		/// <returns>False if the current dispatcher cannot be accessed or has no profiler attached.</returns>
		public static bool UncheckAddin()
		{
			// Returns false when called off the dispatcher thread. CurrentDispatcher would create
			// or return another dispatcher there.
			if (!Dispatcher.CurrentDispatcher.CheckAccess()) return false;
			ConfigProvider profiler;
			lock (Profilers)
			{
				// Only the lookup is locked. NavigateActivator then runs outside the lock.
				if (!Profilers.TryGetValue(Dispatcher.CurrentDispatcher, out profiler)) return false;
			}
			return profiler.NavigateActivator();
		}
		#endregion
	}
}
