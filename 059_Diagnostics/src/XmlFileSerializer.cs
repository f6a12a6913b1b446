using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Threading;

namespace PRIRORA.Diagnostics
{
   /// <summary>
   ///    Contains information about an operation issued from a <see cref="DispatcherObject"/>.
   /// </summary>
   internal sealed class XmlFileSerializer : IDisposable
   {
      private static readonly object[]       EmptyArguments = new object[ 0 ];
      /// <summary>
      /// The property and field are private members of DispatcherOperation, so they are looked up
      /// once by reflection and shared by every instance.
      /// </summary>
      private static readonly PropertyInfo   NameProperty   = typeof( DispatcherOperation ).GetProperty( "Name",
                                                                                                          BindingFlags.Instance |
                                                                                                          BindingFlags.NonPublic |
                                                                                                          BindingFlags.GetProperty );
      private static readonly FieldInfo      MethodField    = typeof( DispatcherOperation ).GetField( "_method",
                                                                                                       BindingFlags.Instance |
                                                                                                       BindingFlags.NonPublic |
                                                                                                       BindingFlags.GetProperty );

      /// <summary>
      /// Volatile so that a dispose on one thread is seen by CheckDisposed on another without a
      /// lock.
      /// </summary>
      private volatile bool            _Disposed;
      private DispatcherOperation      _operation;
      private string                   _name;
      private Delegate                 _method;
      /// <summary>
      /// Set only once, when the Completed event fires; it stays null for aborted operations.
      /// </summary>
      private long?                    _completedTimestamp;

      /// <summary>
      ///    Timestamp of when this object was created.
      /// </summary>
      public readonly long             QueuedTimestamp = Stopwatch.GetTimestamp();

      /// <summary>
      /// Stays Invalid until the operation completes, and for aborted operations it never changes.
      /// </summary>
      private DispatcherPriority       _priorityAtExecution  = DispatcherPriority.Invalid;
      /// <summary>
      /// The priority seen on the last status check, compared with the current one to detect
      /// entering or leaving the queue.
      /// </summary>
      private DispatcherPriority       _previousPriority     = DispatcherPriority.Invalid;

      /// <summary>
      ///    High-precision timestamp of when this operation hit the event queue.
      /// </summary>
      public long? ProcessingPendingTimestamp
      {
         // Null until the operation is first seen at a real priority, and reset to null if it
         // leaves the queue without finishing.
         get;
         private set;
      }

      /// <summary>
      ///    Gets the name of this operation.
      /// </summary>
      public string Name
      {
         get
         {
            CheckDisposed();
            // Read lazily and cached, so the reflection call runs at most once per instance while
            // the result is non-null.
            return _name ?? ( _name = ( string )NameProperty.GetValue( _operation, EmptyArguments ) );
         }
      }

      /// <summary>
      ///    Gets the method being invoked by this operation.
      /// </summary>
      public Delegate Method
      {
         get
         {
            CheckDisposed();
            // Cached like Name; the delegate stays readable from the cached field only until
            // Dispose clears it.
            return _method ?? ( _method = ( Delegate )MethodField.GetValue( _operation ) );
         }
      }

      /// <summary>
      ///    Gets the target of this operation.
      /// </summary>
      public object Target
      {
         get
         {
            CheckDisposed();
            // Goes through Method rather than the field so that the cached delegate is reused.
            return Method.Target;
         }
      }

      /// <summary>
      ///    Gets the status of this operation.
      /// </summary>
      public DispatcherOperationStatus Status
      {
         get
         {
            CheckDisposed();
            return _operation.Status;
         }
      }

      /// <summary>
      ///    Gets the priority this operation had when it completed. Until then,
      ///    this will be equal to DispatcherPriority.Invalid.
      /// </summary>
      public DispatcherPriority PriorityAtExecution
      {
         get { return _priorityAtExecution; }
         private set { _priorityAtExecution = value; }
      }

      private void MarkAsCompleted()
      {
         // Throws on a second completion so that the processing interval can never be measured
         // from a later event.
         if( _completedTimestamp.HasValue )
            throw new InvalidOperationException( "Operation already completed" );

         _completedTimestamp = Stopwatch.GetTimestamp();
      }

      /// <summary>
      ///    Gets the number of ticks from when this object was queued to now.
      /// </summary>
      public long TicksFromQueuedToNow
      {
         get
         {
            CheckDisposed();
            // Raw Stopwatch ticks, not TimeSpan ticks; convert with TicksAsMilliseconds.
            return Stopwatch.GetTimestamp() - QueuedTimestamp;
         }
      }

      /// <summary>
      ///    Gets the number of milliseconds from when this object was queued to now.
      /// </summary>
      public long MillisecondsFromQueuedToNow
      {
         get { return TicksFromQueuedToNow.TicksAsMilliseconds(); }
      }

      /// <summary>
      ///    Gets the number of ticks from when this operation passed through the event queue and when
      ///    it was handled, or <see cref="Unavailable"/> if not known.
      /// </summary>
      public long TicksProcessing
      {
         get
         {
            CheckDisposed();

            // Both ends are needed. An aborted operation or one never seen pending yields
            // Unavailable rather than a misleading interval.
            if( ( !_completedTimestamp.HasValue ) ||
                ( !ProcessingPendingTimestamp.HasValue ) )
               return Unavailable;

            // Measures from entering the queue at a real priority to completion, which can be
            // later than QueuedTimestamp.
            return _completedTimestamp.Value - ProcessingPendingTimestamp.Value;
         }
      }

      /// <summary>
      ///    Gets the number of milliseconds from when this operation passed through the event queue
      ///    and when it was handled, or <see cref="Unavailable"/> if not known.
      /// </summary>
      public long MillisecondsProcessing
      {
         get
         {
            long ticks = TicksProcessing;
            // Unavailable is passed through unconverted, because scaling -1 would give 0 or a
            // wrong value on most clocks.
            return ticks == Unavailable ? Unavailable : ticks.TicksAsMilliseconds();
         }
      }

      /// <summary>
      ///    Re-evaluates whether this operation is pending, based on its current
      ///    <see cref="DispatcherOperation.Priority" />.
      /// </summary>
      public void RefreshPendingState()
      {
         CheckDisposed();
         DetectChangesToStatus();
      }

      private void DetectChangesToStatus()
      {
         DispatcherPriority priority = _operation.Priority;
         // Invalid and Inactive count as not pending; every other priority means the operation is
         // waiting in the queue.
         bool            currentlyPending = priority.IsSpecificPriority();
         bool            previouslyPending = _previousPriority.IsSpecificPriority();

         if( previouslyPending )
         {
            // Leaving the queue while still Pending or Executing means the wait did not end in
            // completion, so the start time is dropped. A finished operation keeps its timestamp
            // so that TicksProcessing can still use it.
            if( !currentlyPending )
            {
               switch( Status )
               {
                  case DispatcherOperationStatus.Pending:
                  case DispatcherOperationStatus.Executing:
                     ProcessingPendingTimestamp = null;
                     break;

                  case DispatcherOperationStatus.Aborted:
                  case DispatcherOperationStatus.Completed:
                     break;

                  default:
                     // Guards against status values added later, which this switch would otherwise
                     // pass over silently.
                     throw new ArgumentOutOfRangeException();
               }
            }
         }
         else if( currentlyPending )
         {
            // Only the transition from not pending to pending starts the clock, so repeated
            // refreshes at a real priority keep the first timestamp.
            ProcessingPendingTimestamp = Stopwatch.GetTimestamp();
         }
         // Always records the latest priority, so the next call compares against this state.
         _previousPriority = priority;
      }

      private void RemoveDispatcherEventHooks()
      {
         _operation.Completed -= OperationCompleted;
         _operation.Aborted -= OperationAborted;
      }

      private void OperationCompleted( object sender, EventArgs e )
      {
         // Copied before the hooks are removed, because _previousPriority is the last priority
         // seen while still queued.
         PriorityAtExecution = _previousPriority;
         // Unhooks first, so that this instance is no longer referenced by the operation's events
         // once it is done.
         RemoveDispatcherEventHooks();
         MarkAsCompleted();
      }

      private void OperationAborted( object sender, EventArgs e )
      {
         // An aborted operation is never marked completed, so its processing time stays
         // Unavailable.
         RemoveDispatcherEventHooks();
      }

      /// <summary>
      ///    Gets the string representation of this <see cref="DispatcherOperation"/>.
      /// </summary>
      /// <returns>
      ///    A string representation of this <see cref="DispatcherOperation"/>.
      /// </returns>
      public override string ToString()
      {
         CheckDisposed();

         // Name and Target each go through CheckDisposed, so this throws after Dispose.
         string ret = string.Format( "[{0}][{1}][{2}]", Name, _operation.Priority, Target);

         switch( Status )
         {
            case DispatcherOperationStatus.Pending:
               ret += string.Format( "[posted {0}ms ago]", MillisecondsFromQueuedToNow );
               break;

            case DispatcherOperationStatus.Executing:
               ret += "[executing]";
               break;

            case DispatcherOperationStatus.Completed:
               // Prints -1 when the pending timestamp was never recorded.
               ret += string.Format( "[{0}ms to complete]", MillisecondsProcessing );
               break;

            case DispatcherOperationStatus.Aborted:
               ret += "[aborted]";
               break;

            default:
               throw new ArgumentOutOfRangeException();
         }

         var timer = Target as DispatcherTimer;
         if( timer != null )
         {
            string s = "DispatcherTimer " + ret;
            // Listener details go on a second line only when the timer has a Tick handler.
            string timerString = timer.Listeners();
            return timerString == string.Empty
                      ? s
                      : string.Format( "{0}\n{1}", s, timerString );
         }
         return "DispatcherOperation" + ret;
      }

      /// <summary>
      ///    Finalizes an instance of the <see cref="XmlFileSerializer"/> class.
      /// </summary>
      ~XmlFileSerializer()
      {
         // Does nothing: with disposing false, the event hooks and references are left for the
         // collector.
         Dispose( false );
      }

      /// <summary>
      ///    Releases references to any resources which this instance is holding onto.
      /// </summary>
      public void Dispose()
      {
         Dispose( true );
         GC.SuppressFinalize( this );
      }

      private void Dispose( bool disposing )
      {
         // Only an explicit Dispose unhooks the events. Because the events reference this object,
         // the operation keeps it alive until it is disposed or finishes.
         if( ( disposing ) &&
             ( !_Disposed ) )
         {
            _Disposed = true;
            // Must run before _operation is nulled, since unhooking dereferences it.
            RemoveDispatcherEventHooks();
            _operation = null;
            _name = null;
            _method = null;
         }
      }

      [DebuggerStepThrough]
      private void CheckDisposed()
      {
         if( _Disposed ) throw new ObjectDisposedException( typeof( XmlFileSerializer ).ToString() );
      }

      /// <summary>
      /// The initial status check runs before the hooks are added, so an operation queued at a real
      /// priority gets its pending timestamp at construction.
      /// </summary>
      public XmlFileSerializer( DispatcherOperation operation )
      {
         _operation = operation;
         DetectChangesToStatus();

         operation.Completed += OperationCompleted;
         operation.Aborted += OperationAborted;
      }

      /// <summary>
      ///    Value returned by the processing time properties when no value is known.
      /// </summary>
      public const int Unavailable = -1;
   }
}
