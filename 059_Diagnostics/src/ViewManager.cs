/*
 * Tracks the life of a WPF DispatcherOperation for diagnostics. The monitor records its creation
 * time, hooks the operation's Completed and Aborted events, and reads the non-public Name and
 * _method members by reflection, caching them on first use. Callers call NotifyStarted once when
 * the operation begins running and NotifyPriorityChanged whenever its priority changes. Those
 * calls and Completed leave Stopwatch timestamps, from which the execution and
 * pending-to-completion times are derived, with -1 meaning not available. After Dispose, which
 * unhooks the events and drops references, most members throw ObjectDisposedException. The
 * extension class converts ticks, tests for an active priority, summarizes a DispatcherTimer's
 * Tick handlers and builds a frame's full method name.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Threading;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.Diagnostics
{
	/// <summary>
	/// Wrapper (monitor) for a DispatcherOperation.
	/// </summary>
	internal sealed class DispatcherOperationMonitor : IDisposable
	{
		/// <summary>
		/// For when a DispatcherOperation hasn't started executing yet.
		/// </summary>
		public const int NotStarted = -1;

		private static readonly object[] EmptyArgs = new object[0];
		/// <summary>
		/// These are looked up once for the type; each monitor reads them per instance through Name
		/// and Method.
		/// </summary>
		private static readonly PropertyInfo NameProperty = typeof( DispatcherOperation ).GetProperty( "Name", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.GetProperty );
		private static readonly FieldInfo MethodField = typeof( DispatcherOperation ).GetField( "_method", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.GetProperty );

		private volatile bool disposed;

		private           DispatcherOperation monitoredOperation;

		private long? startTimestamp;
		private long? completedTimestamp;

		private string    name;
		private Delegate  method;
		public readonly long CreatedTimestamp;

		private long? processingPendingTimestamp;
		private DispatcherPriority priorityAtExecution;

		/// <summary>
		/// Starting at Invalid, which counts as inactive, lets the first UpdatePriority stamp the
		/// pending time if the operation is already active.
		/// </summary>
		private DispatcherPriority lastPriority = DispatcherPriority.Invalid;

		public DispatcherOperationMonitor( DispatcherOperation operation )
		{
			CreatedTimestamp = Stopwatch.GetTimestamp();
			// Stays Invalid until OnCompleted copies in the last seen priority.
			PriorityAtExecution = DispatcherPriority.Invalid;

			monitoredOperation = operation;
			UpdatePriority();
			monitoredOperation.Completed += OnCompleted;
			monitoredOperation.Aborted += OnAborted;
		}

		public long? ProcessingPendingTimestamp
		{
			get
			{
				return processingPendingTimestamp;
			}
			private set
			{
				processingPendingTimestamp = value;
			}
		}

		public string Name
		{
			get
			{
				ThrowIfDisposed();
				// A null result is not cached, so it is read again on the next call.
				return name ?? ( name = (string)NameProperty.GetValue( monitoredOperation, EmptyArgs ) );
			}
		}

		public Delegate Method
		{
			get
			{
				ThrowIfDisposed();
				return method ?? ( method = (Delegate)MethodField.GetValue( monitoredOperation ) );
			}
		}

		public object Target
		{
			get
			{
				ThrowIfDisposed();
				return Method.Target;
			}
		}

		public DispatcherOperationStatus Status
		{
			get
			{
				ThrowIfDisposed();
				return monitoredOperation.Status;
			}
		}

		public DispatcherPriority PriorityAtExecution
		{
			get
			{
				return priorityAtExecution;
			}
			private set
			{
				priorityAtExecution = value;
			}
		}

		private void MarkStarted()
		{
			// Each point may be marked only once; a second NotifyStarted throws
			// InvalidOperationException.
			if( startTimestamp != null )
				throw new InvalidOperationException( "Operation already started" );

			startTimestamp = Stopwatch.GetTimestamp();
		}

		private void MarkCompleted()
		{
			if( completedTimestamp != null )
				throw new InvalidOperationException( "Operation already completed" );

			completedTimestamp = Stopwatch.GetTimestamp();
		}

		public long AgeTicks
		{
			get
			{
				ThrowIfDisposed();
				return Stopwatch.GetTimestamp() - CreatedTimestamp;
			}
		}

		public float AgeMs
		{
			get
			{
				return AgeTicks.TicksToMilliseconds();
			}
		}

		public long PendingToCompletionTicks
		{
			get
			{
				ThrowIfDisposed();
				// -1 stands for a missing end. With the pending time at 1000 ticks and completion
				// at 5000, the result is 4000.
				if( completedTimestamp == null
				    || ProcessingPendingTimestamp == null
				)
				{
					return -1;
				}

				return completedTimestamp.Value - ProcessingPendingTimestamp.Value;
			}
		}

		public long ExecutionTicks
		{
			get
			{
				ThrowIfDisposed();
				if( completedTimestamp == null
				    || startTimestamp == null
				)
				{
					return -1;
				}

				return completedTimestamp.Value - startTimestamp.Value;
			}
		}

		public float PendingToCompletionMs
		{
			get
			{
				long d = PendingToCompletionTicks;
				// The -1 sentinel passes through unconverted, so callers can still test for it.
				return d == -1
					       ? -1
					       : d.TicksToMilliseconds();
			}
		}

		public float ExecutionMs
		{
			get
			{
				long d = ExecutionTicks;
				return d == -1
					       ? -1
					       : d.TicksToMilliseconds();
			}
		}

		public void NotifyPriorityChanged()
		{
			ThrowIfDisposed();

			UpdatePriority();
		}

		public void NotifyStarted()
		{
			ThrowIfDisposed();
			
			MarkStarted();
		}

		private void UpdatePriority()
		{
			var priority = monitoredOperation.Priority;
			// Tracks active/inactive transitions. Going from inactive to active stamps the pending
			// time, and going back to inactive while Pending or Executing clears it. For example,
			// an operation created Inactive and later raised to Normal gets stamped at the raise.
			bool isActive = priority.IsActive();

			if( lastPriority.IsActive() )
			{
				if( !isActive )
					switch( Status )
					{
						case DispatcherOperationStatus.Aborted:
						case DispatcherOperationStatus.Completed:
							break;
						case DispatcherOperationStatus.Executing:
						case DispatcherOperationStatus.Pending:
							ProcessingPendingTimestamp = null;
							break;
						default:
							// Any status outside the four listed throws
							// ArgumentOutOfRangeException.
							throw new ArgumentOutOfRangeException();
					}
			}
			else if( isActive )
				ProcessingPendingTimestamp = Stopwatch.GetTimestamp();

			// Kept for the next call's comparison and for PriorityAtExecution.
			lastPriority = priority;
		}

		private void Unsubscribe()
		{
			monitoredOperation.Completed -= OnCompleted;
			monitoredOperation.Aborted -= OnAborted;
		}

		private void OnCompleted( object sender, EventArgs e )
		{
			// Uses the last priority seen by UpdatePriority rather than reading the operation
			// again.
			PriorityAtExecution = lastPriority;

			Unsubscribe();

			MarkCompleted();
		}

		private void OnAborted( object sender, EventArgs e )
		{
			// Aborted operations never get a completion time, so both durations stay -1.
			Unsubscribe();
		}

		public override string ToString()
		{
			ThrowIfDisposed();

			// Builds, for example, "[name][Normal][target]". A status suffix is appended, then the
			// text is prefixed with "DispatcherTimer " or "DispatcherOperation".
			string s = String.Format( "[{0}][{1}][{2}]",
			                          Name,
			                          monitoredOperation.Priority,
			                          Target
			                        );
			switch( Status )
			{
				case DispatcherOperationStatus.Pending:
					s += String.Format( "[posted {0}ms ago]", AgeMs );
					break;

				case DispatcherOperationStatus.Executing:
					s += "[executing]";
					break;

				case DispatcherOperationStatus.Completed:
					// Shows -1 when the operation was never stamped as active.
					s += String.Format( "[{0}ms to complete]", PendingToCompletionMs );
					break;

				case DispatcherOperationStatus.Aborted:
					s += "[aborted]";
					break;

				default:
					throw new ArgumentOutOfRangeException();
			}

			// Timer operations also get a summary of their Tick handlers.
			var timer = Target as DispatcherTimer;

			if( timer != null )
			{
				string st = "DispatcherTimer " + s;

				string handlers = timer.DescribeTickHandlers();
				if( handlers != String.Empty )
					st += "\n" + handlers;

				return st;
			}

			return "DispatcherOperation" + s;
		}

		~DispatcherOperationMonitor()
		{
			Dispose( false );
		}

		public void Dispose()
		{
			Dispose( true );

			GC.SuppressFinalize( this );
		}

		private void Dispose( bool disposing )
		{
			// A second Dispose does nothing, and the finalizer path leaves everything as it is.
			if( disposing && !disposed )
			{
				disposed = true;

				Unsubscribe();

				monitoredOperation = null;

				name = null;
				method = null;
			}
		}

		[DebuggerStepThrough]
		private void ThrowIfDisposed()
		{
			if( disposed )
				throw new ObjectDisposedException( typeof( DispatcherOperationMonitor ).ToString() );
		}
	}

	/// <summary>
	/// More nonsense to try working with reflection.
	/// </summary>
	internal static class DispatcherDiagnosticsExtensions
	{
		/// <summary>
		/// Reads the non-public Tick field, cast below to the multicast delegate that holds the
		/// handlers.
		/// </summary>
		private static readonly FieldInfo TickField = typeof( DispatcherTimer ).GetField( "Tick", BindingFlags.Instance | BindingFlags.NonPublic );

		public static string DescribeTickHandlers( this DispatcherTimer timer )
		{
			var tick = (MulticastDelegate)TickField.GetValue( timer );
			if( tick == null )
				return String.Empty;

			Delegate[] dlg = tick.GetInvocationList();

			int count = dlg.Length;
			var eventHandlers = new System.Text.StringBuilder();

			// Only the first handler is described and the rest are counted, so three handlers give
			// "    {target, method} + 2 more\n".
			if( count > 0 )
			{
				Delegate d = dlg[ 0 ];
				eventHandlers.Append( "    {" ).Append( d.Target ).Append( ", " ).Append( d.Method ).Append( "}" );

				if( count > 1 )
					eventHandlers.Append( " + " ).Append( count - 1 ).Append( " more\n" );
			}

			return eventHandlers.ToString();
		}

		public static float TicksToMilliseconds( this long ticks )
		{
			// Milliseconds are ticks × 1000 / Frequency. With a frequency of 10,000,000, 25,000
			// ticks give 2.5 ms.
			return (float)( ticks * 1000d ) / Stopwatch.Frequency;
		}

		public static bool IsActive( this DispatcherPriority priority )
		{
			return !( priority == DispatcherPriority.Invalid
				      || priority == DispatcherPriority.Inactive
				    );
		}

		public static string GetFullMethodName( this StackFrame frame )
		{
			MethodBase m = frame.GetMethod();
			string methodName = m.Name;
			Type declaringType = m.DeclaringType;

			// Falls back to the bare method name when the method has no declaring type.
			return declaringType != null
				       ? declaringType.FullName + "." + methodName
				       : methodName;
		}
	}
}
