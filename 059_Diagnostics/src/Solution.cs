using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Threading;

namespace PRIRORA.Diagnostics
{
    /// <summary>
    /// DispatcherOperation wrapper to track statistics for individual operations.
    /// </summary>
    /// 
    /// <remarks>
    /// 
    /// Since early prerelease versions of .Net 4.0 (the period when I started with my
    /// investigation, Silverlight too) I can't make sense of what DispatcherOperation and
    /// DispatcherOperationStatus say. Unfortunately I can't even recall any details anymore
    /// (of what I did not understand).
    /// 
    /// And neither could I make any sense about what happens to a DispatcherTimer by observing
    /// it's Tick event using DispatcherOperation.
    /// 
    /// So I ended up developing an alternative way to measure the performance of dispatched
    /// operations. Luckily I did find the hidden properties of DispatcherOperation and used
    /// them to gain inside where I could not go with the public API.
    /// 
    /// The basic idea is to go crude, but effective: Just measure the state of the operation
    /// at the time I need it. Normally the InvokeDispatcherHook is the only chance to hook
    /// an operation to track it in a semi-superior way. We can't track state transitions
    /// from insertion via execution to completion or abortion.
    /// 
    /// Always study the situation to make up your own view what the code above should mean.
    /// 
    /// What did I find so far? 
    ///  - A DispatcherTimer at Completed, Aborted or Pending (i.e. in Queue) is suspect.
    ///  - Disabling a DispatcherTimer (Completed) is normal to expect.
    ///  - Invoking a method (Tick) yields a new operation which e.g. has the Priority of the
    ///    timer instance that spawned it.
    ///  - An abortion of an operation is technically not easily discernible from all other
    ///    causes to get removed from the Queue. Consider an insertion with a deadline. Such
    ///    an operation will be aborted, when the time is out. It's possible to resend such
    ///    an operation instance at a later time though. Note that this counts as a kind of
    ///    special case; anyway it'll probably wreck your day...
    ///  - DispatcherOperationStatus == Executing should seldomly happen. Mostly because
    ///    DispatcherOperation.Complete is not yet revealed to the public. So we can't observe
    ///    the actual postprocessing. There is also no satisfying explanation about the synthetic
    ///    State property, being more than just a property of DispatcherOperation.
    /// 
    /// The latter point of my finding applies to all versions of .Net from 4.0 to 4.5 as of
    /// Feb-2013.
    /// 
    /// Status observed in the wild so far...
    ///    DispatcherPriority.Normal -> quite frequently (mouse moves over given UI)
    ///    DispatcherPriority.SystemIdle -> while the app is idle a lot
    /// 
    /// </remarks>
    internal sealed class Solution : IDisposable
    {

		public const int NotAvailable = -1;
        /// <summary>
        /// Passed as the index arguments when reading a property that has no parameters.
        /// </summary>
        private static readonly Object[] NoArguments = new Object[0];
        /// <summary>
        /// Reads a non-public WPF member by reflection; if the framework has no such member, the
        /// lookup yields null and Name then throws.
        /// </summary>
        private static readonly PropertyInfo NameProperty = typeof(DispatcherOperation)
            .GetProperty( "Name", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.GetProperty );
        private static readonly FieldInfo MethodField = typeof(DispatcherOperation)
            .GetField( "_method", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.GetProperty );

        private volatile bool _disposed = false;
        private DispatcherOperation _operation;

        private long? _completedTimestamp = null;


        private string _name;
        private Delegate _method;
        public readonly long CreationTimestamp;
        private long? _processingPendingTimestamp = null;
        private DispatcherPriority _priorityAtExecution;
        private DispatcherPriority _lastPriority = DispatcherPriority.Invalid;

        /// <summary>
        /// Initializes a DispatcherOperation wrapper instance.
        /// </summary>
        /// 
        /// <param name="operation">An operation as returned by e.g. BeginInvoke.</param>
        public Solution(DispatcherOperation operation)
        {
            // Stopwatch ticks, not DateTime ticks; use ToMilliseconds to convert.
            this.CreationTimestamp = Stopwatch.GetTimestamp();
            PriorityAtExecution = DispatcherPriority.Invalid;
            this._operation = operation;
            // Called before the event subscriptions so that an already valid priority sets the
            // pending timestamp at construction.
            this.UpdatePriority();
            // These handlers hold this instance alive through the operation until Unsubscribe
            // runs.
            this._operation.Completed += this.Operation_Completed;
            this._operation.Aborted += this.Operation_Aborted;
        }

        /// <summary>
        /// Gets the timestamp when the operation became pending for processing.
        /// </summary>
        public long? ProcessingPendingTimestamp
        {
            get
            {
                return this._processingPendingTimestamp;
            }
            private set
            {
                this._processingPendingTimestamp = value;
            }
        }

        /// <summary>
        /// Gets the name of the operation, e.g. the name of the DispatcherTimer it was spawned from.
        /// </summary>
        /// <remarks>
        /// There is a more convoluted way of getting the name of a DispatcherTimer which keeps
        /// meaningful references of itself if it is a named NameScope member of an UI element...
        /// </remarks>
        public string Name
        {
            get
            {
                this.ThrowIfDisposed();
                // The reflected name is cached after the first read; a null result is read again
                // on every access.
                return this._name ?? ( this._name = (string)NameProperty.GetValue( this._operation, NoArguments ) );
            }
        }

        /// <summary>
        /// Gets the Delegate of the method being spawned, usually a MethodInfo instance.
        /// </summary>
        public Delegate Method
        {
            get
            {
                this.ThrowIfDisposed();
                // Cached on first read like Name; Dispose clears the cache.
                return this._method ?? ( this._method = (Delegate)MethodField.GetValue( this._operation ) );
            }
        }

        /// <summary>
        /// Convenience to get the target instance of the Delegate - e.g. where to call the method on.
        /// </summary>
        public Object Target
        {
            get
            {
                this.ThrowIfDisposed();
                // Null for a static method delegate.
                return this.Method.Target;
            }
        }

        /// <summary>
        /// Gets the status of the operation at the time it was accessed - mostly the time the InvokeDispatcherHook executes.
        /// </summary>
        public DispatcherOperationStatus Status
        {
            get
            {
                this.ThrowIfDisposed();
                return this._operation.Status;
            }
        }

        /// <summary>
        /// Gets the priority of the operation, this should reflect the priority of the event happening,
        /// e.g. the priority of the DispatcherTimer, this operation was spawned by.
        /// </summary>
        public DispatcherPriority PriorityAtExecution
        {
            get
            {
                return this._priorityAtExecution;
            }
            private set
            {
                this._priorityAtExecution = value;
            }
        }

        /// <summary>
        /// Marks the end of the lifetime of the operation - need not be an aborting operation; can be just getting executed/completed.
        /// </summary>
        /// <remarks>
        /// Care should be taken to understand the implications of this property, e.g. what QueueTime will yield afterwards.
        /// </remarks>
        /// <exception cref="InvalidOperationException">When the instance was already marked to be completed.</exception>
        private void MarkCompleted()
        {
            if (this._completedTimestamp.HasValue)
                throw new InvalidOperationException("Operation already completed");

	        this._completedTimestamp = Stopwatch.GetTimestamp();
        }

        /// <summary>
        /// Gets the actual lifetime of the operation.
        /// </summary>
        public long Lifetime
        {
            get
            {
                this.ThrowIfDisposed();
                // Keeps growing after completion; it is measured from construction to now, not to
                // completion.
                return Stopwatch.GetTimestamp() - this.CreationTimestamp;
            }
        }

        /// <summary>
        /// Gets the operation's lifetime in ms.
        /// </summary>
        public long LifetimeMilliseconds
        {
            get
            {
                // For example, 5,000,000 ticks at a frequency of 10,000,000 per second gives 500
                // ms.
                return this.Lifetime.ToMilliseconds();
            }
        }

        /// <summary>
        /// Gets the times of the operation, from queueing-time till execution-time, in Stopwatch units.
        /// </summary>
        /// <returns>
        /// -1 when the operation was not completed or aborted at the time the property was accessed.
        /// </returns>
        public long QueueTime
        {
            get
            {
                this.ThrowIfDisposed();

				// Both the pending and the completed timestamps are needed; an aborted operation
				// never gets a completed timestamp and so always yields -1.
				if ( !this._completedTimestamp.HasValue || !ProcessingPendingTimestamp.HasValue)
					return -1;

				// This spans from becoming pending to completing, so it includes the execution
				// time as well as the wait.
				return this._completedTimestamp.Value - ProcessingPendingTimestamp.Value;
            }
        }

        /// <summary>
        /// Gets the time from queueing till execution of the operation in milliseconds.
        /// </summary>
        public long QueueTimeMilliseconds
        {
            get
            {
                long time = this.QueueTime;
                // The -1 sentinel is passed through without conversion, since converting it would
                // give 0.
                if( time == -1 )
                    return -1;
                return time.ToMilliseconds();
            }
        }

        public void Update()
        {
            this.ThrowIfDisposed();

            this.UpdatePriority();
        }

        private void UpdatePriority()
        {
            var priority = this._operation.Priority;
            bool isValidPriority = priority.IsValid();
            // A valid to invalid priority change is handled here; an invalid to valid change
            // records the pending start below.
            if( this._lastPriority.IsValid() )
            {
                if ( !isValidPriority )
                {
                    // Status uses ThrowIfDisposed, so this path throws after Dispose.
                    switch ( this.Status )
                    {
                            case DispatcherOperationStatus.Aborted:
                            // Pending - then the later event Aborted happens
                            // Executing - just before here the event Completed happens
                            // Completed - should not happen
                            break;
                        case DispatcherOperationStatus.Completed:
                        {
                           break;
                        }
                        case DispatcherOperationStatus.Pending:
                        case DispatcherOperationStatus.Executing:
                            // The pending timestamp is dropped while pending or executing, so
                            // QueueTime stays -1 until the priority becomes valid again.
                            ProcessingPendingTimestamp = null;
                            break;
                        default:
                            // Guards against a status value outside the four known ones.
                            throw new ArgumentOutOfRangeException();
                    }
                }
            }
            else
            {
                if (isValidPriority)
                    ProcessingPendingTimestamp = Stopwatch.GetTimestamp();
            }
            // Remembered so that Operation_Completed can record the priority that was in effect
            // when the operation finished.
            this._lastPriority = priority;
        }

        private void Unsubscribe()
        {
            this._operation.Completed -= this.Operation_Completed;
            this._operation.Aborted -= this.Operation_Aborted;
        }

        void Operation_Completed(object sender, EventArgs e)
        {
            // Uses the last priority seen through Update, which may be older than the operation's
            // current priority.
            this.PriorityAtExecution = this._lastPriority;
            this.Unsubscribe();
            this.MarkCompleted();
        }

        void Operation_Aborted(object sender, EventArgs e)
        {
            // An abort only unsubscribes; no completed timestamp is recorded, so QueueTime stays
            // -1.
            this.Unsubscribe();
        }

        public override String ToString()
        {
            this.ThrowIfDisposed();

            String text = String.Format("[{0}][{1}][{2}]",
                                     this.Name,
                                     this._operation.Priority,
                                     this.Target);
            switch (this.Status)
	        {
                case DispatcherOperationStatus.Pending:
                    text += String.Format("[posted {0}ms ago]", this.LifetimeMilliseconds);
                    break;
                case DispatcherOperationStatus.Executing:
                    text += "[executing]";
                    break;
                case DispatcherOperationStatus.Completed:
                    // Prints -1ms when no pending timestamp was recorded.
                    text += String.Format("[{0}ms to complete]", this.QueueTimeMilliseconds);
                    break;
                case DispatcherOperationStatus.Aborted:
                    text += "[aborted]";
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
	        }

	        var timer = this.Target as DispatcherTimer;
	        if( timer != null )
        	{
        		const string PREFIX = "DispatcherTimer ";
        		var threadingInfo = PREFIX + text;

        		string event_tick_add_invocation_list = timer.DescribeTickHandlers();

        		// DescribeTickHandlers returns an empty string when there are no handlers, and
        		// only the header line is returned then.
        		if( event_tick_add_invocation_list == string.Empty )
        			return threadingInfo;
        		
	        	return string.Format( "{0}\n{1}", threadingInfo, event_tick_add_invocation_list );
        	}
	        else
		        return "DispatcherOperation" + text;

            
        }

        ~Solution()
        {
            this.Dispose( false );
        }

        public void Dispose()
        {
            this.Dispose( true );
            GC.SuppressFinalize(this);
        }
        
        void Dispose( bool disposing )
        {
            // The finalizer path does nothing, because touching _operation events from a finalizer
            // is not reliable.
            if( disposing && !this._disposed )
            {
                this._disposed = true;
                // Must run before _operation is cleared, since Unsubscribe dereferences it.
                this.Unsubscribe();
				this._operation = null;
				this._name = null;
				this._method = null;
            }
        }

        [DebuggerStepThrough]
	    void ThrowIfDisposed()
        {
            if( this._disposed )
                throw new ObjectDisposedException( typeof(Solution).ToString() );
        }
    }

}
