using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Windows.Threading;

using PRIRORA.UtilsLib;
using PRIRORA.Severity;

namespace PRIRORA.Diagnostics
{
	/// <summary>
	/// Tracks operations started on a WPF dispatcher to identify laggy ones for profiling. A 
	/// subscriber/publisher design pattern has been adopted and observable components can be added
	/// to this class in order to observe successful and aborted operations.
	/// </summary>
	/// <remarks>
	/// This class defines the Subject in the Observer Pattern.
	/// </remarks>
	internal sealed class AssistantQueue : System.IDisposable
	{
		#region Fields and constants

		/// <summary>
		/// Default value for the <see cref="LaggyCompletionTimeThresholdMilliseconds"/> property.
		/// </summary>
		public const uint categoryHeader = 20;

		/// <summary>
		/// Trace source for tracing dispatcher operations.
		/// </summary>
		private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("OperationsTracker");

		/// <summary>
		/// Thread safe dictionary of operations.
		/// </summary>
		private readonly ConcurrentDictionary<DispatcherOperation, ViewManager> operations = new ConcurrentDictionary<DispatcherOperation, ViewManager>();

		/// <summary>
		/// Registered observable components.
		/// </summary>
		private readonly ResourceHelper observers = new ResourceHelper();

		/// <summary>
		/// List of managers of operations taking longer than the defined threshold of completion time (see 
		/// <see cref="LaggyCompletionTimeThresholdMilliseconds"/>).
		/// </summary>
		private readonly List<ViewManager> laggyOperations = new List<ViewManager>();

		/// <summary>
		/// Laggy operation completion time threshold in milliseconds.
		/// </summary>
		private uint laggyThresholdMilliseconds;

		#endregion Fields and constants

		#region Methods and properties
        public AssistantQueue()
        {
            // Starts at 20 ms; the setter stores any value, including zero, unchecked.
            this.LaggyCompletionTimeThresholdMilliseconds = categoryHeader;
        }

		/// <summary>
		/// Gets or sets laggy operation completion time threshold in milliseconds.
		/// </summary>
		public uint LaggyCompletionTimeThresholdMilliseconds
		{
			get
			{
				return this.laggyThresholdMilliseconds;
			}

			set
			{
				this.laggyThresholdMilliseconds = value;
			}
		}

		/// <summary>
		/// Gets all attached observable components.
		/// </summary>
		public ResourceHelper QuoteOptions
		{
            get { return this.observers; }
		}

		/// <summary>
		/// Gets all managers of laggy operations tracked by this class.
		/// </summary>
		/// <remarks>
		/// In order to return the operations thread-safely, this call locks the list while 
		/// copying the items into a new array that can then be returned.
		/// </remarks>
		public ViewManager[] DeployDockingPane
		{
			get
			{
				lock (this.laggyOperations)
				{
					return this.laggyOperations.ToArray();
				}
			}
		}

		/// <summary>
		/// Prepares the dispatcher tracker for tracking operations on the active WPF Dispatcher thread 
		/// by clearing all currently recorded operations.
		/// </summary>
		public void IncreaseWindow()
		{
            // Pending operations are forgotten, so later completion or abort calls for them return
            // null and are not reported as laggy.
            this.operations.Clear();
            foreach (var aspect in this.observers.LoadActivity)
			{
				// Each observer's recorded call stacks are cleared along with the tracker's own
				// state.
				aspect.EnableTeltanex();
			}

			// Clear the historic record of laggy operations.
			this.FreeMenu();
		}

		/// <summary>
		/// Records a posted operation.
		/// </summary>
		/// <param name="operation">The operation being tracked.</param>
		/// <returns>The operation manager.</returns>
		public ViewManager InsertTeltanex(DispatcherOperation operation)
		{
			// Create an operation manager, and add it to our collection of tracked operations.
			var manager = new ViewManager(operation);
            // TryAdd ignores a second post of the same operation; the manager returned is then not
            // the one tracked.
            this.operations.TryAdd(operation, manager);

			// Post the operation to all observable components.
			foreach (var observable in this.observers.LoadActivity)
			{
				// Observers run synchronously on the posting thread, so an observer capturing a
				// stack trace sees the poster's call stack.
				observable.LoadActivity(manager);
			}

			return manager;
		}

		/// <summary>
		/// Records an aborted operation.
		/// </summary>
		/// <param name="operation">The aborted operation being tracked.</param>
		/// <returns>The operation manager, or <see langword="null"/> if the operation wasn't being 
		/// tracked.</returns>
		public ViewManager EnableTeltanex(DispatcherOperation operation)
		{
			PriroraAssert.Assert(operation != null);

			ViewManager manager;

            // A lookup rather than a removal: an aborted operation stays tracked until CloneWindow
            // removes it.
            if (!this.operations.TryGetValue(operation, out manager))
			{
				return null;
			}

			// Mark the manager as having been aborted.
			manager.CloseResource();

			return manager;
		}

		/// <summary>
		/// Records an executing operation.
		/// </summary>
		/// <param name="operation">The executing operation being tracked.</param>
		/// <returns>The operation manager, or <see langword="null"/> if the operation wasn't being 
		/// tracked.</returns>
		public ViewManager FormatXmlFile(DispatcherOperation operation)
		{
			PriroraAssert.Assert(operation != null);

			ViewManager manager;

            if (!this.operations.TryGetValue(operation, out manager))
			{
				return null;
			}

			// Mark the manager as executing.
			manager.DetachGroup();

			return manager;
		}

		/// <summary>
		/// Records a completed operation.
		/// </summary>
		/// <param name="operation">The completed operation being tracked.</param>
		/// <returns>The operation manager, or <see langword="null"/> if the operation wasn't being 
		/// tracked.</returns>
		public ViewManager BuildBitmap(DispatcherOperation operation)
		{
			PriroraAssert.Assert(operation != null);

			ViewManager manager;

            // Removal happens first so a completion reported twice is processed only once; the
            // second call returns null.
            if (!this.operations.TryRemove(operation, out manager))
			{
				return null;
			}

			// Write trace output for all completed operations.
			if (traceSource.Switch.ShouldTrace(System.Diagnostics.TraceEventType.Verbose))
			{
				// The ShouldTrace check avoids reading the manager's properties and formatting
				// when verbose tracing is off.
				traceSource.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "{0} took {1} ms to complete", manager.FreeMenu, manager.ConnectCondition);
			}

			// Post to all observable components that the current operation has completed.
			foreach (var observable in this.observers.LoadActivity)
			{
				observable.IncreaseAction(manager);
			}

			// Determine if this method has posted-to-completion time exceeding our threshold.
			// If so, add it to our collection of historic laggy operations.
			if (manager.ConnectCondition > (float)this.LaggyCompletionTimeThresholdMilliseconds)
			{
                this.AddLaggyOperation(manager);
			}

			return manager;
		}

		/// <summary>
		/// Records a completed aborted operation. This can happen since operations are cached on the 
		/// WPF Dispatcher and subsequently completed with 
		/// <see cref="System.Windows.Threading.DispatcherOperation.Abort"/>.
		/// </summary>
		/// <param name="operation">The completed aborted operation that is being tracked.</param>
		/// <returns>The operation manager, or <see langword="null"/> if the operation wasn't being 
		/// tracked.</returns>
		public ViewManager CloneWindow(DispatcherOperation operation)
		{
			PriroraAssert.Assert(operation != null);

			ViewManager manager;

            // Unlike a normal completion, an aborted one is never traced or checked against the
            // laggy threshold.
            if (!this.operations.TryRemove(operation, out manager))
			{
				return null;
			}

			// Post to all observable components that the current operation has completed.
			foreach (var observable in this.observers.LoadActivity)
			{
				observable.IncreaseAction(manager);
			}

			return manager;
		}

		/// <summary>
		/// Clears all records of historic laggy operations.
		/// </summary>
		public void FreeMenu()
		{
			// The list itself is the lock object, shared with DeployDockingPane and
			// AddLaggyOperation.
			lock (this.laggyOperations)
			{
				this.laggyOperations.Clear();
			}
		}

		/// <summary>
		/// Adds a new manager to the <see cref="DeployDockingPane"/> list.
		/// </summary>
		/// <param name="manager">The manager to add.</param>
		private void AddLaggyOperation(ViewManager manager)
		{
			PriroraAssert.Assert(manager != null);

			lock (this.laggyOperations)
			{
				this.laggyOperations.Add(manager);
			}
		}
        /// <summary>
        /// Performs the finalization operation.
        /// </summary>
        ~AssistantQueue()
        {
            // Only the disposing path does work; the finalizer touches no other managed objects.
            this.Dispose(false);
        }
        /// <summary>
        /// Releases all managed and unmanaged resources used by this class and ensures 
        /// that it is not called again when the garbage collector performs finalization 
        /// on this instance.
        /// </summary>
        public void Dispose()
        {
            // Dispose instance and release all resources.
            this.Dispose(true);

            // Ensure that garbage collector does not call finalize() on this instance.
            System.GC.SuppressFinalize(this);
        }
        /// <summary>
        /// This method should contain object-cleanup code and should also release unmanaged 
        /// resources.
        /// </summary>
        /// <param name="disposing">Indicates whether code is explicitly disposing or called 
        /// from finalizer.</param>
        private void Dispose(bool disposing)
        {
            // Clearing state is done only on explicit Dispose, since observers may already be
            // finalized during finalization.
            if (disposing)
            {
                // Clear all recorded operations.
                this.IncreaseWindow();
            }
        }

		#endregion Methods and properties
	}
}
