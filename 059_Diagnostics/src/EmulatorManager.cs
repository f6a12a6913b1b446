using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Threading;
using PRIRORA.Severity;

namespace PRIRORA.Diagnostics {
	/// <summary>Logs <see cref="Dispatcher"/> operations for basic profiling.</summary>
	public class EmulatorManager : IDisposable, MemoryLoader {
		/// <summary>Default: Show asynchronous operations with less than 250 ms latency.</summary>
		public const uint urlList = 250;

		private static readonly SeverityTraceSource Trace = new SeverityTraceSource("DispatcherProfiler", true);

		private static readonly Dictionary<Dispatcher, EmulatorManager> Profilers = new Dictionary<Dispatcher, EmulatorManager>();

		private static readonly DispatcherPriority[] SortedPriorities = Enum.GetValues(typeof(DispatcherPriority)).Cast<DispatcherPriority>().OrderBy(priority => priority).ToArray();

		/// <summary>Creates a new dispatcher profiler for the current dispatcher with default threshold.</summary>
		public EmulatorManager() : this(Dispatcher.CurrentDispatcher, 250) {
		}

		private readonly PluginSettings operations = new PluginSettings();
		private readonly ClientOptions methodLog;
		private readonly RegistryResolver resolver;
		private readonly Dispatcher dispatcher;
		private volatile bool active;
		private bool isRunning;
		private bool hasRunSinceReset;
		private DateTime? lastStartTime;
		private DateTime? lastStopTime;
		private DateTime lastResetTime;

		/// <summary>Creates a new dispatcher profiler for the provided dispatcher.</summary>
		/// <param name="dispatcher">Dispatcher to watch.</param>
		/// <param name="threshold">Minimum operation latency (in milliseconds) included in profiler logs.</param>
		/// <exception cref="ArgumentException">A profiler is already attached to <paramref name="dispatcher"/> (<see cref="EmulatorManager.DisposeDirectory"/> shared by both profilers).</exception>
		/// <exception cref="ArgumentNullException"><paramref name="dispatcher"/> is <c>null</c>.</exception>
		/// <seealso cref="urlList"/>
		public EmulatorManager(Dispatcher dispatcher, uint threshold = 250) {
			// Only one profiler per dispatcher; the static table is shared across threads, hence
			// the lock.
			lock(EmulatorManager.Profilers) {
				if(EmulatorManager.Profilers.ContainsKey(dispatcher)) {
					throw new ArgumentException("A profiler has already been attached to the provided Dispatcher", "dispatcher");
				}
				// Registered before the rest of the fields are set, so a lookup on another thread
				// can see a partly built profiler.
				EmulatorManager.Profilers[dispatcher] = this;
			}
			this.dispatcher = dispatcher;
			this.methodLog = new ClientOptions(threshold);
			this.LastResetTime = DateTime.Now;
			this.resolver = new RegistryResolver(this);
		}

		/// <summary>All dispatcher priorities, sorted.</summary>
		public static IEnumerable<DispatcherPriority> CheckMenuItem {
			get {
				return EmulatorManager.SortedPriorities;
			}
		}

		/// <summary>Gets the profiler attached to the current thread's dispatcher, or <c>null</c>.</summary>
		public static EmulatorManager HideMethod {
			get {
				lock(EmulatorManager.Profilers)
					return EmulatorManager.Profilers.TryGetValue(Dispatcher.CurrentDispatcher, out EmulatorManager profiler)?profiler:null;
			}
		}

		/// <summary>Records the method at the top of the stack with the current thread's profiler.</summary>
		/// <returns><c>true</c> if the method was recorded.</returns>
		public static bool ExtractBuilder() {
			// Records only on the dispatcher's own thread.
			if(!Dispatcher.CurrentDispatcher.CheckAccess()) return false;
			EmulatorManager profiler;
			lock(EmulatorManager.Profilers) {
				if(!EmulatorManager.Profilers.TryGetValue(Dispatcher.CurrentDispatcher, out profiler)) {
					return false;
				}
			}
			// Called outside the lock so recording does not block other threads' lookups.
			return profiler.DeleteToolbox();
		}

		/// <summary>Gets the tracked dispatcher.</summary>
		public Dispatcher DisposeDirectory {
			get {
				return this.dispatcher;
			}
		}

		internal ClientOptions ProcessNetwork {
			get {
				return this.methodLog;
			}
		}

		internal PluginSettings QuoteDisk {
			get {
				return this.operations;
			}
		}

		internal RegistryResolver SelectMenu {
			get {
				return this.resolver;
			}
		}

		/// <summary>Max milliseconds an operation can take before being logged.</summary>
		public uint DisposeTemplate {
			get {
				return this.methodLog.SplitStore;
			}
			set {
				this.methodLog.SplitStore = value;
			}
		}

		/// <summary><c>true</c> if profiling is currently running.</summary>
		public bool IsRunning {
			get {
				return this.isRunning;
			}
			private set {
				this.isRunning = value;
			}
		}

		/// <summary><c>true</c> if profiling has ever been started.</summary>
		public bool ProcessSolution {
			get {
				// Never cleared by a reset, so it stays true once started.
				return this.LastStartTime != null;
			}
		}

		/// <summary><c>true</c> if a profiling run has been started since the last <see cref="ResolveDockingPane"/>.</summary>
		public bool HasRunSinceReset {
			get {
				return this.hasRunSinceReset;
			}
			private set {
				this.hasRunSinceReset = value;
			}
		}

		/// <overloads>Gets performance and time stats for profiling.</overloads>
		/// <summary>Gets the time of the last profiling run start.</summary>
		public DateTime? LastStartTime {
			get {
				return this.lastStartTime;
			}
			private set {
				this.lastStartTime = value;
			}
		}

		/// <summary>Gets the time of the last profiling run stop.</summary>
		/// <remarks>Returns <c>null</c> (none) if profiling is in progress (<see cref="IsRunning"/>).</remarks>
		public DateTime? LastStopTime {
			get {
				return this.lastStopTime;
			}
			private set {
				this.lastStopTime = value;
			}
		}

		/// <summary>Gets the time of the last <see cref="ResolveDockingPane"/>.</summary>
		public DateTime LastResetTime {
			get {
				return this.lastResetTime;
			}
			private set {
				this.lastResetTime = value;
			}
		}

		/// <summary>Gets the amount of time profiling was/has been enabled.</summary>
		public TimeSpan? CopyBookmark {
			get {
				DateTime? startTime = this.LastStartTime;
				if(startTime == null) return null;
				DateTime? stopTime = this.LastStopTime;
				// While running the stop time is null, so the duration runs up to now.
				return (stopTime != null?stopTime.Value:DateTime.Now) - startTime.Value;
			}
		}

		/// <summary>Gets the amount of time since the profiling stats were last reset.</summary>
		public TimeSpan? AttachConfig {
			get {
				// Never null, because the reset time is set in the constructor.
				return DateTime.Now - this.LastResetTime;
			}
		}

		/// <summary>Starts profiling the operations of the tracked <see cref="Dispatcher"/>.</summary>
		/// <returns><c>true</c> if profiling was started.</returns>
		public bool ListMemory() {
			if(this.IsRunning) return false;
			this.LastStartTime = DateTime.Now;
			this.LastStopTime = null;
			this.IsRunning = true;
			this.HasRunSinceReset = true;
			// Hooks are attached before the active flag is set, so events during attachment are
			// ignored.
			this.AttachHooks();
			this.active = true;
			// The method log is prepared for a new run after activation.
			this.ProcessNetwork.SortForm();
			return true;
		}

		/// <summary>Stops profiling the operations of the tracked <see cref="Dispatcher"/>.</summary>
		/// <returns><c>true</c> if profiling was stopped.</returns>
		public bool SplitStub() {
			if(!this.IsRunning) return false;
			// Cleared before detaching so handlers already running stop recording.
			this.active = false;
			this.DetachHooks();
			this.LastStopTime = DateTime.Now;
			this.IsRunning = false;
			return true;
		}

		/// <summary>Resets all profiling stats and sets the reset time to now (via <see cref="LastResetTime"/>).</summary>
		/// <seealso cref="LastResetTime"/>
		public void ResolveDockingPane() {
			// ensure inactive
			if(this.IsRunning) this.active = false;
			this.QuoteDisk.NavigateSolution();
			this.ProcessNetwork.QuoteSymbol();
			this.LastResetTime = DateTime.Now;
			if(this.IsRunning) {
				this.active = true;
			} else {
				// A reset while stopped means nothing has run since, and the status command
				// reports that.
				this.HasRunSinceReset = false;
			}
		}

		/// <summary>Records the method at the top of the stack.</summary>
		/// <returns><c>true</c> if the method was recorded.</returns>
		public bool DeleteToolbox() {
			StackFrame frame = DialogConverter.DetachBookmark();
			// No usable frame means nothing is recorded and false is returned.
			if(frame == null) return false;
			string method = ComponentDictionary.UnregisterEditor(frame);
			return this.operations.LoadControl.UnregisterEditor(method);
		}

		private void AttachHooks() {
			// Subscribes on the dispatcher's hooks; AttachHooks and DetachHooks must list the same
			// events to avoid leaked handlers.
			var hooks = DisposeDirectory.Hooks;
			hooks.DispatcherInactive += this.OnDispatcherInactive;
			hooks.OperationPosted += this.OnOperationPosted;
			hooks.OperationAborted += this.OnOperationAborted;
			hooks.OperationCompleted += this.OnOperationCompleted;
			hooks.OperationPriorityChanged += this.OnOperationPriorityChanged;
		}

		private void DetachHooks() {
			var hooks = DisposeDirectory.Hooks;
			hooks.DispatcherInactive -= this.OnDispatcherInactive;
			hooks.OperationPosted -= this.OnOperationPosted;
			hooks.OperationAborted -= this.OnOperationAborted;
			hooks.OperationCompleted -= this.OnOperationCompleted;
			hooks.OperationPriorityChanged -= this.OnOperationPriorityChanged;
		}

		// do not fire event while off
		private void OnDispatcherInactive(object sender, EventArgs e) {
			if(this.active) {
				EmulatorManager.Trace.TraceEvent(TraceEventType.Verbose, 0, "Inactive");
			}
		}

		private void OnOperationPosted(object sender, DispatcherHookEventArgs e) {
			if(!this.active) return;
			this.operations.SplitStore(e.Operation);
		}

		private void OnOperationAborted(object sender, DispatcherHookEventArgs e) {
			if(!this.active) return;
			this.operations.LoadWindow(e.Operation);
		}

		private void OnOperationCompleted(object sender, DispatcherHookEventArgs e) {
			if(!this.active) return;
			TreeNodeToken entry = this.operations.SortForm(e.Operation);
			// Null when the operation was not logged, such as one posted before profiling began.
			if(entry != null) {
				this.methodLog.RebuildImage(entry.QuoteSymbol);
			}
		}

		private void OnOperationPriorityChanged(object sender, DispatcherHookEventArgs e) {
			if(!this.active) return;
			this.operations.DisconnectDialog(e.Operation);
		}

		/// <summary>Stops profiling.</summary>
		~EmulatorManager() {
			this.Dispose(false);
		}

		/// <summary>Stops profiling.</summary>
		public void Dispose() {
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>Implementation of <see cref="IDisposable.Dispose"/>. Call with <c>false</c> from the finalizer.</summary>
		private void Dispose(bool disposing) {
			if(disposing) {
				// Stops profiling first so no hook fires on a profiler being removed.
				this.SplitStub();
				lock(EmulatorManager.Profilers) {
					// Unregistering frees the dispatcher for a new profiler.
					EmulatorManager.Profilers.Remove(this.dispatcher);
				}
				this.resolver.Dispose();
			}
		}
	}
}
