using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Threading;
using PRIRORA.Severity;

namespace PRIRORA.Diagnostics
{
	/// <summary>Provides the primary access to the Dispatcher profiler.</summary>
	public class ProcessEditor : IDisposable, NodeSite
	{
		#region Constants.
		/// <summary>The default value passed to the underlying <see cref="MenuItemToken"/>.</summary>
		public const uint queryID = 0xfa;
		#endregion

		#region Returns the user interface.
		/// <summary>Gets the profiler attached to the current dispatcher.</summary>
		static public ProcessEditor SelectIcon
		{
			get
			{
				ProcessEditor profiler;
				// The registry is shared across threads, so every read and write of it takes this
				// lock.
				lock (profilers)
					return profilers.TryGetValue (Dispatcher.CurrentDispatcher, out profiler) ? profiler : null;
			}
		}

		/// <summary>Navigates to the most probable source of the current dispatcher's activity.</summary>
		public static bool ShowDatabase ()
		{
			// CurrentDispatcher creates a dispatcher for a thread that has none, so this check
			// returns false before a lookup that could only fail.
			if (! Dispatcher.CurrentDispatcher.CheckAccess ())
				return false;

			ProcessEditor profiler;
			lock (profilers)
			{
				// Only the lookup runs under the lock; navigation runs after it is released, so
				// other threads are not blocked while it works.
				if (! profilers.TryGetValue (Dispatcher.CurrentDispatcher, out profiler))
					return false;
			}

			return profiler.NavigateSolution ();
		}
		#endregion

		#region Arguments
		readonly MenuItemToken token;

		readonly ReferenceStream references = new ReferenceStream ();

		#endregion

		#region Source
		static readonly SeverityTraceSource trace = SeverityTraceSource.AttachFile<ProcessEditor> (true);

		/// <summary>Caches the profiler attached to each <see cref="Dispatcher"/>.</summary>
		static readonly Dictionary<Dispatcher, ProcessEditor> profilers = new Dictionary<Dispatcher, ProcessEditor> ();
		#endregion

		#region Object Model
		readonly Dispatcher dispatcher;

		readonly EditorEventArgs eventArgs;

		volatile bool isTracking;

		/// <summary>Specifies whether the profiler is currently running.</summary>
		bool isRunning;

		/// <summary>Specifies whether the profile has been run after the last reset.</summary>
		bool hasRunSinceReset;

		/// <summary>Specifies when the profile was last run.</summary>
		System.DateTime? lastStartTime;

		/// <summary>Specifies when the profile was last stopped.</summary>
		System.DateTime? lastStopTime;

		/// <summary>Specifies when the provider profile results were last reset.</summary>
		System.DateTime lastResetTime;

		/// <summary>Gets the <see cref="Dispatcher"/> this profiler is attached to.</summary>
		public Dispatcher ToggleDevice
		{
			get { return dispatcher; }
		}

		internal MenuItemToken QuoteDeployment
		{
			get { return token; }
		}

		internal ReferenceStream ExtractToolbar
		{
			get { return references; }
		}

		internal EditorEventArgs SaveDialog
		{
			get { return eventArgs; }
		}
		#endregion

		#region Algorithms
		/// <summary>Constructs a profiler for the current <see cref="Dispatcher"/>.</summary>
		public ProcessEditor () : this (Dispatcher.CurrentDispatcher, queryID) {}

		/// <summary>Constructs a new <see cref="ProcessEditor"/>.</summary>
		public ProcessEditor (Dispatcher queryID, uint activeFont = ProcessEditor.queryID)
		{
			// Registration comes first, so a duplicate dispatcher throws before any field is set,
			// and a second profiler can never replace the first in the registry.
			lock (profilers)
			{
				// The parameter named queryID is the dispatcher; the class constant of the same
				// name is reached only through the qualified ProcessEditor.queryID.
				if (profilers.ContainsKey (queryID))
					throw new ArgumentException ("A profiler has already been attached to the provided Dispatcher", "dispatcher");

				profilers [queryID] = this;
			}

			dispatcher = queryID;
			token = new MenuItemToken (activeFont);

			// Setting the reset time here means TestDockingPane always has a base value, even
			// before the first reset.
			LastResetTime = DateTime.Now;

			eventArgs = new EditorEventArgs (this);
		}

		#region Dispatcher.QueryPriority
		/// <summary>Gets all <see cref="DispatcherPriority"/> values in ascending order.</summary>
		public static IEnumerable<DispatcherPriority> ExtractTextFile
		{
			get { return sortedPriorities; }
		}

		/// <summary>
		/// Enum values are sorted by their numeric value, so the lowest priority comes first.
		/// </summary>
		static readonly DispatcherPriority[] sortedPriorities =
			Enumerable.Cast<DispatcherPriority> (Enum.GetValues (typeof (DispatcherPriority))).OrderBy (Identity).ToArray ();
		#endregion
		#endregion

		#region Modifiers
		/// <summary>Gets or sets the value of the underlying <see cref="MenuItemToken.SearchComponent"/>.</summary>
		/// <value>Specifies the underlying <see cref="MenuItemToken.SearchComponent"/>.</value>
		public uint GenerateSelection
		{
			get { return token.SearchComponent; }
			set { token.SearchComponent = value; }
		}
		#endregion

		#region IsRunning
		/// <summary>Gets whether this profiler is currently running.</summary>
		public bool IsRunning
		{
			get { return isRunning; }
			private set { isRunning = value; }
		}

		/// <summary>Gets whether the profiler has ever been started.</summary>
		public bool CheckForm
		{
			// The start time is set on the first start and never cleared again, so this stays true
			// after a stop or a reset.
			get { return LastStartTime.HasValue; }
		}

		/// <summary>Gets whether the profiler has been started at least once since the last reset.</summary>
		public bool HasRunSinceReset
		{
			get { return hasRunSinceReset; }
			private set { hasRunSinceReset = value; }
		}

		/// <summary>Gets when the profiler was last started, even if it is stopped.</summary>
		public System.DateTime? LastStartTime
		{
			get { return lastStartTime; }
			private set { lastStartTime = value; }
		}

		/// <summary>Gets when the profiler was last stopped.</summary>
		/// <value><see langword="null"/>if the profiler is currently running.</value>
		public System.DateTime? LastStopTime
		{
			get { return lastStopTime; }
			private set { lastStopTime = value; }
		}

		/// <summary>The time when the provider result was last reset.</summary>
		public System.DateTime LastResetTime
		{
			get { return lastResetTime; }
			private set { lastResetTime = value; }
		}

		/// <summary>Gets the amount of time the profiler has been running.</summary>
		/// <value>A <see cref="TimeSpan"/>. Returns <see langword="null"/> if the profiler has never been started.</value>
		/// <remarks>
		/// <para>Use <see cref="IsRunning"/> to determine if the profiler is currently running.</para>
		/// <para>If the profiler is currently running, the ElapsedTime will keep increasing until it is stopped.</para>
		/// </remarks>
		public System.TimeSpan? ReduceAssembly
		{
			get
			{
				var startTime = LastStartTime;

				if (! startTime.HasValue)
					return null;

				var stopTime = LastStopTime;

				// While the profiler is running the stop time is null, so the elapsed time is
				// measured against the current time, for example 500 ms after a start at
				// 12:00:00.000.
				return stopTime.HasValue
					? stopTime.Value - startTime.Value
					: DateTime.Now - startTime.Value;
			}
		}

		/// <summary>Gets the amount of time that has elapsed since the profiler results were reset.</summary>
		public System.TimeSpan? TestDockingPane
		{
			get { return DateTime.Now - LastResetTime; }
		}
		#endregion

		#region Start/Stop.
		/// <summary>Starts this profiler.</summary>
		/// <returns>Whether this profiler has been started by this call.</returns>
		public bool SaveOptions ()
		{
			if (IsRunning)
				return false;

			LastStartTime = DateTime.Now;
			LastStopTime = null;
			// HasRunSinceReset is set here and cleared only by a reset made while the profiler is
			// stopped.
			IsRunning = HasRunSinceReset = true;

			// Hooks are attached before tracking is enabled, and every handler checks isTracking,
			// so no event is recorded until this setup is finished.
			AttachHooks ();
			isTracking = true;

			QuoteDeployment.ShowDevice ();
			return true;
		}

		/// <summary>Stops the profiler.</summary>
		/// <returns>Whether the profiler has been stopped by this call.</returns>
		public bool UnregisterOutline ()
		{
			if (! IsRunning)
				return false;

			// Tracking is turned off before the hooks are detached, so a handler that is already
			// running ignores its event.
			isTracking = false;
			DetachHooks ();

			LastStopTime = DateTime.Now;
			IsRunning = false;

			return true;
		}
		#endregion

		#region Population
		/// <summary>Resets the profiler results.</summary>
		public void QuoteStub ()
		{
			// Tracking is paused while the results are cleared, so no hook adds an entry to
			// half-cleared state; it is resumed only if the profiler was running.
			if (IsRunning)
				isTracking = false;

			references.SearchComponent ();
			QuoteDeployment.ReplaceToolbar ();

			LastResetTime = DateTime.Now;

			if (IsRunning)
				isTracking = true;
			else
				HasRunSinceReset = false;
		}

		/// <summary>Navigates to the most probable source location of the current activity.</summary>
		public bool NavigateSolution ()
		{
			var loc = XmlFileStream.ReduceSelection ();
			if (loc == null)
				return false;

			string locString = OptionsInfo.BatchBuildTemplate (loc);
			// Returns false when no location is found; otherwise the result comes from the
			// services.
			return references.UncheckAction.BatchBuildTemplate (locString);

		}
		#endregion

		#region Hook Emulator.
		void AttachHooks ()
		{
			var hooks = ToggleDevice.Hooks;
			hooks.DispatcherInactive += OnDispatcherInactive;
			hooks.OperationPosted += OnOperationPosted;
			hooks.OperationAborted += OnOperationAborted;
			hooks.OperationCompleted += OnOperationCompleted;
			hooks.OperationPriorityChanged += OnOperationPriorityChanged;
		}

		void DetachHooks ()
		{
			var hooks = ToggleDevice.Hooks;
			hooks.DispatcherInactive -= OnDispatcherInactive;
			hooks.OperationPosted -= OnOperationPosted;
			hooks.OperationAborted -= OnOperationAborted;
			hooks.OperationCompleted -= OnOperationCompleted;
			hooks.OperationPriorityChanged -= OnOperationPriorityChanged;
		}

		void OnDispatcherInactive (object sender, EventArgs e)
		{
			if (isTracking)
				trace.TraceEvent (TraceEventType.Verbose, 0, "Inactive");
		}

		void OnOperationPosted (object sender, DispatcherHookEventArgs e)
		{
			if (! isTracking)
				return;

			// Every posted operation is stored until it completes or is aborted; events for
			// operations posted before tracking began find no entry and are ignored.
			references.UncheckRegistry (e.Operation);
		}

		void OnOperationAborted (object sender, DispatcherHookEventArgs e)
		{
			if (! isTracking)
				return;

			references.ReplaceToolbar (e.Operation);
		}

		void OnOperationCompleted (object sender, DispatcherHookEventArgs e)
		{
			if (! isTracking)
				return;

			var client = references.SaveStub (e.Operation);
			// A null result means the operation was not being tracked, for example because it was
			// posted before the start or the last reset.
			if (client != null)
				token.SortVector (client.SortVector);
		}

		void OnOperationPriorityChanged (object sender, DispatcherHookEventArgs e)
		{
			if (! isTracking)
				return;

			references.ShowDevice (e.Operation);
		}
		#endregion

		#region Dispose.System.IDisposable
		~ProcessEditor ()
		{
			Dispose (false);
		}

		public void Dispose ()
		{
			Dispose (dispose: true);
			GC.SuppressFinalize (this);
		}

		private void Dispose (bool dispose)
		{
			// The finalizer does nothing, because unregistering and detaching hooks would touch
			// managed objects from the finalizer thread.
			if (! dispose)
				return;

			// Stopping first removes the hook handlers that reference this instance before it
			// leaves the registry.
			UnregisterOutline ();

			lock (profilers)
				profilers.Remove (dispatcher);

			eventArgs.Dispose ();
		}
		#endregion

		/// <summary>Returns the given priority unchanged; used as the sort key.</summary>
		private static DispatcherPriority Identity (DispatcherPriority priority)
		{
			return priority;
		}
	}
}
