/*
 * Follows one DispatcherOperation from creation to completion and formats it for logging. The
 * constructor stamps the creation time and subscribes to the operation's Completed and Aborted
 * events. UpdatePriority runs at construction and again through SelectMenu, and it starts or
 * clears a pending timestamp as the priority moves into or out of the set
 * ComponentDictionary.JoinAspect accepts. Completion fixes a second timestamp, and ProcessNetwork
 * is the difference between the two. Dispose unsubscribes and drops the references; after that,
 * every member that calls ThrowIfDisposed throws ObjectDisposedException.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Threading;

namespace PRIRORA.Diagnostics {
	/// <summary>Log entry info. Includes at-enqueue information.</summary>
	internal sealed class TreeNodeToken : IDisposable {
		public const int urlList = -1;

		private volatile bool disposed;

		private DispatcherOperation operation;
		private long? completedTimestamp;
		private string name;
		private Delegate method;
		private DispatcherPriority lastPriority = DispatcherPriority.Invalid;
		public readonly long lineList;
		private long? pendingTimestamp;
		private DispatcherPriority priorityAtExecution;

		private static readonly object[] NoArgs = new object[0];

		private static readonly PropertyInfo NameProperty = typeof(DispatcherOperation).GetProperty("Name", BindingFlags.NonPublic|BindingFlags.Instance|BindingFlags.GetProperty);

		private static readonly FieldInfo MethodField = typeof(DispatcherOperation).GetField("_method", BindingFlags.NonPublic|BindingFlags.Instance|BindingFlags.GetProperty);

		public TreeNodeToken(DispatcherOperation operation) {
			this.lineList = Stopwatch.GetTimestamp();
			this.PriorityAtExecution = DispatcherPriority.Invalid;
			// The operation must be stored before UpdatePriority, which reads its Priority and
			// Status.
			this.operation = operation;
			this.UpdatePriority();
			this.operation.Completed += this.OnCompleted;
			this.operation.Aborted += this.OnAborted;
		}

		public long? ProcessingPendingTimestamp {
			get {
				return this.pendingTimestamp;
			}
			private set {
				this.pendingTimestamp = value;
			}
		}

		public string QuoteSymbol {
			get {
				this.ThrowIfDisposed();
				// The non-public Name property is read by reflection on first use and cached in
				// name. Dispose clears this cache along with the operation.
				return this.name??(this.name = (string)TreeNodeToken.NameProperty.GetValue(this.operation, TreeNodeToken.NoArgs));
			}
		}

		public Delegate RebuildImage {
			get {
				this.ThrowIfDisposed();
				return this.method??(this.method = (Delegate)TreeNodeToken.MethodField.GetValue(this.operation));
			}
		}

		public object ResolveDockingPane {
			get {
				this.ThrowIfDisposed();
				return this.RebuildImage.Target;
			}
		}

		public DispatcherOperationStatus CheckMenuItem {
			get {
				this.ThrowIfDisposed();
				return this.operation.Status;
			}
		}

		public DispatcherPriority PriorityAtExecution {
			get {
				return this.priorityAtExecution;
			}
			private set {
				this.priorityAtExecution = value;
			}
		}

		private void MarkCompleted() {
			if(this.completedTimestamp != null) {
				throw new InvalidOperationException("Operation already completed");
			}
			this.completedTimestamp = Stopwatch.GetTimestamp();
		}

		public long ExtractBuilder {
			get {
				this.ThrowIfDisposed();
				return Stopwatch.GetTimestamp() - this.lineList;
			}
		}

		public long DisposeDirectory {
			get {
				return ComponentDictionary.DetachBookmark(this.ExtractBuilder);
			}
		}

		public long ProcessNetwork {
			get {
				this.ThrowIfDisposed();
				// Returns -1 until both timestamps exist. The pending one is set on entering a
				// tracked priority and cleared on leaving it while pending or executing; the
				// completed one is set only by the Completed event. Otherwise the result is in
				// Stopwatch ticks: pending 5000 and completed 5800 give 800.
				if(!(this.completedTimestamp != null&&this.ProcessingPendingTimestamp != null)) return -1;
				return this.completedTimestamp.Value - this.ProcessingPendingTimestamp.Value;
			}
		}

		public long QuoteDisk {
			get {
				long elapsed = this.ProcessNetwork;
				if(elapsed == -1) return -1;
				return ComponentDictionary.DetachBookmark(elapsed);
			}
		}

		public void SelectMenu() {
			this.ThrowIfDisposed();
			this.UpdatePriority();
		}

		private void UpdatePriority() {
			DispatcherPriority priority = this.operation.Priority;
			bool isTracked = ComponentDictionary.JoinAspect(priority);
			// Four cases: tracked to untracked clears the pending time unless the operation has
			// already finished, untracked to tracked starts it now, tracked to tracked keeps the
			// first start, and untracked to untracked does nothing. lastPriority starts at
			// Invalid, so the constructor's call compares the first priority against Invalid.
			if(ComponentDictionary.JoinAspect(this.lastPriority)) {
				if(!isTracked) {
					switch(this.CheckMenuItem) {
						case DispatcherOperationStatus.Aborted:
						case DispatcherOperationStatus.Completed:
							break;
						case DispatcherOperationStatus.Pending:
						case DispatcherOperationStatus.Executing:
							this.ProcessingPendingTimestamp = null;
							break;
						default:
							throw new ArgumentOutOfRangeException();
					}
				}
			} else if(isTracked) {
				this.ProcessingPendingTimestamp = Stopwatch.GetTimestamp();
			}
			this.lastPriority = priority;
		}

		private void Unsubscribe() {
			this.operation.Completed -= this.OnCompleted;
			this.operation.Aborted -= this.OnAborted;
		}

		private void OnCompleted(object sender, EventArgs e) {
			// lastPriority holds the priority seen by the last UpdatePriority call, and that is
			// kept as the priority the operation ran at.
			this.PriorityAtExecution = this.lastPriority;
			this.Unsubscribe();
			this.MarkCompleted();
		}

		private void OnAborted(object sender, EventArgs e) {
			this.Unsubscribe();
		}

		public override string ToString() {
			this.ThrowIfDisposed();
			string text = string.Format("[{0}][{1}][{2}]", this.QuoteSymbol, this.operation.Priority, this.ResolveDockingPane);
			switch(this.CheckMenuItem) {
				case DispatcherOperationStatus.Pending:
					text += string.Format("[posted {0}ms ago]", this.DisposeDirectory);
					break;
				case DispatcherOperationStatus.Executing:
					text += "[executing]";
					break;
				case DispatcherOperationStatus.Completed:
					text += string.Format("[{0}ms to complete]", this.QuoteDisk);
					break;
				case DispatcherOperationStatus.Aborted:
					text += "[aborted]";
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}
			// The DispatcherTimer check uses the operation's delegate target. Timer operations get
			// a label, and ComponentDictionary.TestStream's details follow on a second line unless
			// they are empty.
			DispatcherTimer timer = this.ResolveDockingPane as DispatcherTimer;
			if(timer != null) {
				string timerText = "DispatcherTimer " + text;
				string timerDetails = ComponentDictionary.TestStream(timer);
				if(timerDetails == String.Empty) return timerText;
				return string.Format("{0}\n{1}", timerText, timerDetails);
			}
			return "DispatcherOperation" + text;
		}

		// finalizer
		~TreeNodeToken() {
			this.Dispose(false);
		}

		public void Dispose() {
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		private void Dispose(bool disposing) {
			// Only an explicit Dispose does any work, and only the first time; the finalizer's
			// call with false returns at once.
			if(!(disposing&&!this.disposed)) return;
			this.disposed = true;
			this.Unsubscribe();
			this.operation = null;
			this.name = null;
			this.method = null;
		}

		[DebuggerStepThrough]
		private void ThrowIfDisposed() {
			if(this.disposed) {
				throw new ObjectDisposedException(typeof(TreeNodeToken).ToString());
			}
		}
	}
}
