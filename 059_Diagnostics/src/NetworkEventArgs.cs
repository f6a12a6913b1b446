using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Threading;

namespace PRIRORA.Diagnostics {
	/// <summary>
	/// Times a dispatcher operation from posting through completion.
	/// </summary>
    internal sealed class NetworkEventArgs : IDisposable
    {
		//Value returned when a duration is not available
		public const int UninitializedTimestamp = -1;

		/// <summary>
		/// Volatile so a disposal on one thread is seen by VerifyInvariants on another.
		/// </summary>
		private volatile bool disposed;

		private DispatcherOperation operation;

		private string name;
		private Delegate target;

		/// <summary>
		/// Gets the timestamp where the operation was posted.
		/// </summary>
		public readonly long PostedTimestamp;
		private long? invokedTimestamp;
		private long? completedTimestamp;
		private DispatcherPriority executionPriority;

		/// <summary>
		/// Starts as Invalid so that the first valid priority seen sets the invoked timestamp.
		/// </summary>
		private DispatcherPriority priorityInProgress = DispatcherPriority.Invalid;

		/// <summary>
		/// Empty index argument array shared by every reflection property read.
		/// </summary>
		private static readonly object[] body = new object[] { };

		/// <summary>
		/// Reads non-public members of DispatcherOperation through reflection; if they are absent
		/// these are null and the name and method getters throw.
		/// </summary>
		private static readonly PropertyInfo namePropInfo =
			typeof(DispatcherOperation).GetProperty("Name", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.GetProperty);

		private static readonly FieldInfo methodFieldInfo = typeof(DispatcherOperation).GetField("_method", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.GetProperty);

		/// <summary>
		/// Initializes a timer for the given operation
		/// </summary>
		public NetworkEventArgs(DispatcherOperation op) {
			PostedTimestamp = Stopwatch.GetTimestamp();
			PriorityAtExecution = DispatcherPriority.Invalid;
			operation = op;
			// Takes the first priority reading before subscribing, so an operation already at a
			// valid priority starts timing from construction.
			UpdateInvokedTimestamp();
			operation.Completed += OnOperationCompleted;
			operation.Aborted += OnOperationAborted;
		}

		/// <summary>
		/// Timestamp at which the operation was seen at a valid priority, if any.
		/// </summary>
		public long? ProcessingPendingTimestamp {
			get {
				return invokedTimestamp;
			}
			private set {
				invokedTimestamp = value;
			}
		}

		private void Completed() {
			if (completedTimestamp.HasValue)
			{
				throw new InvalidOperationException("Operation already completed");
			}
			// Completing twice throws, so each timer records only one completion time.
			completedTimestamp = Stopwatch.GetTimestamp();
		}

		/// <summary>
		/// Clock ticks elapsed since the operation was posted.
		/// </summary>
		public long OperationProcessingTime {
			get {
				VerifyInvariants();
				return Stopwatch.GetTimestamp() - PostedTimestamp;
			}
		}

		/// <summary>
		/// Gets the clock ticks between the operation reaching a valid priority and its completion.
		/// </summary>
		/// <remarks>
		/// Will return -1 if the operation has not yet been invoked, or the operation was never completed.
		/// </remarks>
		public long OperationDuration {
			get {
				VerifyInvariants();
				if (!completedTimestamp.HasValue || !ProcessingPendingTimestamp.HasValue) {
					return UninitializedTimestamp;
				}
				// Measured from when the operation last reached a valid priority, not from
				// posting, so time spent inactive is excluded.
				return completedTimestamp.Value - ProcessingPendingTimestamp.Value;
			}
		}

		/// Time in ms since the operation was posted.
		public long OperationProcessingTimeInMilliseconds {
			get {
				return OperationProcessingTime.ToMilliseconds();
			}
		}

		/// <summary>
		/// Gets the time in ms between the operation reaching a valid priority and its completion.
		/// </summary>
		/// <remarks>
		/// Will return -1 if the operation has not yet been invoked, or the operation was never completed.
		/// </remarks>
		public long OperationDurationInMilliseconds {
			get {
				long duration = OperationDuration;
				if (duration == UninitializedTimestamp) {
					return UninitializedTimestamp;
				}
				return duration.ToMilliseconds();
			}
		}

		/// <summary>
		/// Re-reads the operation's current priority.
		/// </summary>
		public void Refresh() {
			VerifyInvariants();
			UpdateInvokedTimestamp();
		}

		/// <remarks>Sets or resets the invocation timestamp when the operation's priority changes between valid and invalid.</remarks>
		private void UpdateInvokedTimestamp() {
            DispatcherPriority newPriority = operation.Priority;
            bool oldValid = priorityInProgress.IsValidPriority();
            if (newPriority.IsValidPriority()) {
                if (!oldValid) {
                    // Only the change from invalid to valid resets the start; staying valid keeps
                    // the first timestamp.
                    ProcessingPendingTimestamp = Stopwatch.GetTimestamp();
                }
            } else if (oldValid) {
                switch (Status) {
                    case DispatcherOperationStatus.Aborted:
                    case DispatcherOperationStatus.Completed:
                        break;
                    // A still-running operation dropped to an invalid priority loses its start, so
                    // its duration stays -1 until it becomes valid again.
                    case DispatcherOperationStatus.Pending:
                    case DispatcherOperationStatus.Executing:
                        ProcessingPendingTimestamp = default(long?);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            priorityInProgress = newPriority;
        }

		private void RemoveListeners()
        {
            operation.Completed -= OnOperationCompleted;
            operation.Aborted -= OnOperationAborted;
		}

		private void OnOperationCompleted(object sender, EventArgs e) {
            // Captures the last priority read before completion; if no read happened since posting
            // this is the priority at construction.
            PriorityAtExecution = priorityInProgress;
			RemoveListeners();
			Completed();
		}

		private void OnOperationAborted(object sender, EventArgs e) {
			// An aborted operation never sets a completion time, so its duration stays -1.
			RemoveListeners();
		}

		/// <summary>
        /// Returns a string description of this timer and its associated dispatcher operation or timer.
        /// </summary>
        public override string ToString()
        {
            VerifyInvariants();
			string ret = $"[{OperationName}][{operation.Priority}][{Target}]";
			switch(Status) {
				case DispatcherOperationStatus.Pending:
					ret += $"[posted {OperationProcessingTimeInMilliseconds}ms ago]";
					break;
				case DispatcherOperationStatus.Executing:
					ret += "[executing]";
					break;
				case DispatcherOperationStatus.Completed:
					ret += $"[{OperationDurationInMilliseconds}ms to complete]";
					break;
				case DispatcherOperationStatus.Aborted:
					ret += "[aborted]";
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}

            DispatcherTimer opAsTimer = Target as DispatcherTimer;
			if (opAsTimer != null)
			{
				string timerStr = "DispatcherTimer " + ret;
				string timerDelegates = opAsTimer.DescribeTickHandlers();

				// Tick handlers go on a second line only when there are any.
				return timerDelegates != String.Empty ?
                    $"{timerStr}\n{timerDelegates}" : timerStr;
			}
			return "DispatcherOperation" + ret;
        }

        /// <summary>
        /// The name of the method being invoked.
        /// </summary>
        public string OperationName {
            get {
                VerifyInvariants();
                // The name and delegate are cached on first read and cleared on dispose.
                return name ??
                       (name = (string) namePropInfo.GetValue(operation, body));
            }
        }

        /// <summary>
        /// The method being invoked.
        /// </summary>
        /// <remarks>
        /// In addition to being the method the operation was initialized with, this will also
        /// have the method's target as its target.
        /// </remarks>
        public Delegate Method {
			get {
                VerifyInvariants();
				return target ?? (target = (Delegate) methodFieldInfo.GetValue(operation));
			}
		}

		/// <summary>
		/// The object method is invoked on.
		/// </summary>
		public object Target {
			get {
                VerifyInvariants();
				return Method.Target;
			}
		}

		/// <summary>
		/// Current status of the operation
		/// </summary>
        public DispatcherOperationStatus Status {
            get {
                VerifyInvariants();
                return operation.Status;
            }
        }

        /// <summary>
        /// Priority of the operation when it completed.
		/// </summary>
        public DispatcherPriority PriorityAtExecution {
            get {
                return executionPriority;
            }
            private set {
                executionPriority = value;
            }
        }

        ~NetworkEventArgs()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
			GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Repeated Dispose calls are ignored; the finalizer path does nothing, because the
                // operation's events may already be gone.
                if (!disposed)
                {
                    disposed = true;
					RemoveListeners();
					operation = null;
					name = null;
					target = null;
                }
            }
        }

		[DebuggerStepThrough]
        private void VerifyInvariants() {
            if (disposed) {
                throw new ObjectDisposedException(typeof (NetworkEventArgs).ToString());
            }
        }
    }
}
