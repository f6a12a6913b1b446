/*
 * Wraps a WPF DispatcherOperation to time it. It stamps the moment of wrapping, the moment the
 * operation's priority enters one that OptionsInfo.PublishClient accepts, and the moment the
 * operation completes. The constructor subscribes to Completed and Aborted. Completion records the
 * priority the operation ran at and the end time, and both events unsubscribe. The operation's
 * non-public name and delegate are read by reflection and cached. SaveDialog must be called after
 * a priority change so the pending stamp follows it, and Dispose detaches early.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Threading;

namespace PRIRORA.Diagnostics
{
    internal sealed class TemplateTable : IDisposable
    {
        /// <summary>
        /// Sentinel returned by the duration properties when a start or end stamp is missing.
        /// </summary>
        public const int queryID = -1;

        public TemplateTable( DispatcherOperation operation )
        {
            // Taken first so that ShowDatabase measures from the moment of wrapping; the values
            // are Stopwatch ticks.
            syncObjectDisposed = Stopwatch.GetTimestamp();                
            // Invalid means the operation has not completed yet; OnCompleted replaces it.
            PriorityAtExecution = DispatcherPriority.Invalid;

            this.operation = operation;
            // Evaluates the starting priority against previousPriority, which is still Invalid.
            // The pending stamp is therefore set now if the current priority passes PublishClient
            // and Invalid does not.
            UpdatePriority();

            this.operation.Completed += OnCompleted;                
            this.operation.Aborted   += OnAborted;
        }

        /// <summary>
        /// Stopwatch stamp of when the priority entered an accepted one. It is null until that
        /// happens, and null again after the priority leaves an accepted one while the operation is
        /// pending or executing.
        /// </summary>
        public long?    ProcessingPendingTimestamp { get; private set; }

        public string       SortVector
        {
            get {
                    ThrowIfDisposed();
                    // Read once through reflection and then cached, so later calls skip the
                    // reflection.
                    return  name  ?? ( name = ( string ) NameProperty.GetValue( operation, NoArguments ) );
                }
        }

        public Delegate     ClearPlugin
        {
            get {
                    ThrowIfDisposed();
                    return  method  ?? ( method = ( Delegate ) MethodField.GetValue( operation ) );
                }
        }
        /// <summary>
        /// The object the operation's delegate is bound to, which is null for a delegate to a
        /// static method.
        /// </summary>
        public object   QuoteStub
        {
            get {
                    ThrowIfDisposed();
                    return ClearPlugin.Target;
                }
        }

        public DispatcherOperationStatus   ExtractTextFile
        {
            get {
                    ThrowIfDisposed();
                    return operation.Status;
                }
        }

        public DispatcherPriority   PriorityAtExecution { get; private set; }

        #region Methods {
        /// <summary>
        /// Throws on a second call, so completion is recorded only once.
        /// </summary>
        private void    MarkCompleted()
        {
            if( completedTimestamp.HasValue )
                throw new InvalidOperationException( "Operation already completed" );

            completedTimestamp = Stopwatch.GetTimestamp();
        }
        #endregion

        #region Properties
        public long ShowDatabase
        {
            get {
                    ThrowIfDisposed();
                    // Raw Stopwatch ticks since the wrapper was created.
                    return Stopwatch.GetTimestamp() - syncObjectDisposed;
                }
        }

        /// <summary>
        /// The same span passed through OptionsInfo.ReduceSelection; ToString shows the result as
        /// milliseconds.
        /// </summary>
        public long ToggleDevice => OptionsInfo.ReduceSelection( ShowDatabase );

        public long QuoteDeployment
        {
            get {
                    ThrowIfDisposed();
                    // A pending stamp at tick 1000 and a completion at tick 5000 give 4000 ticks;
                    // if either stamp is missing, the sentinel -1 is returned.
                    return  completedTimestamp.HasValue && ProcessingPendingTimestamp.HasValue   ?   completedTimestamp.Value - ProcessingPendingTimestamp.Value
                                                                                              :   queryID;
                }
        }

        public long ExtractToolbar
        {
            get {
                    var     pending = QuoteDeployment;
                    // The sentinel is passed through unconverted so that callers can still
                    // recognise it.
                    return  pending == queryID ? queryID : OptionsInfo.ReduceSelection( pending );
                }
        }

        #endregion
        #region Methods
        /// <summary>
        /// Public entry point for re-evaluating the priority. Here it is called only from this
        /// method and the constructor, so it must be called whenever the operation's priority
        /// changes.
        /// </summary>
        public void     SaveDialog()
        {
            ThrowIfDisposed();
            UpdatePriority();
        }

        private void    UpdatePriority()
        {
            var     currentPriority = operation.Priority;
            var     currentIsEnabled = OptionsInfo.PublishClient( currentPriority );
            // Going from accepted to not accepted while still pending or executing drops the start
            // stamp, so time spent outside accepted priorities is not counted; a completed or
            // aborted operation keeps its stamp. Going from not accepted to accepted sets a new
            // start stamp. Going from accepted to accepted keeps the original stamp.
            if( OptionsInfo.PublishClient( previousPriority ) ) {
                         if( !currentIsEnabled ) {
                                                     switch( ExtractTextFile )
                                                     {
                                                         case DispatcherOperationStatus.Pending:
                                                         case DispatcherOperationStatus.Executing:  ProcessingPendingTimestamp = null;                      break;
                                                         case DispatcherOperationStatus.Completed:
                                                         case DispatcherOperationStatus.Aborted:    break;
                                                         // Any status outside the four known values throws.
                                                         default:                                   throw new ArgumentOutOfRangeException();
                                                     }
                                                 }
                     }
            else
                if( currentIsEnabled )        ProcessingPendingTimestamp = Stopwatch.GetTimestamp();

            // Stored so the next change sees the last observed priority.
            previousPriority = currentPriority;
        }

        private void    Unsubscribe()
        {
            operation.Completed -= OnCompleted;
            operation.Aborted   -= OnAborted;
        }
        #endregion

        #region Callbacks
        /// <summary>
        /// The priority is captured as the one the operation completed at. Unsubscribing before
        /// MarkCompleted means a repeated Completed event cannot reach the throw in MarkCompleted.
        /// </summary>
        private void    OnCompleted( object sender, EventArgs e )
        {
            PriorityAtExecution = operation.Priority;

            Unsubscribe();

            MarkCompleted();
        }

        /// <summary>
        /// An aborted operation never gets a completion stamp, so its durations stay at the
        /// sentinel.
        /// </summary>
        private void  OnAborted( object sender, EventArgs e )
        {
            Unsubscribe();
        }

        #endregion

        #region Constants
        private static readonly object[]  NoArguments = new object[0];

        /// <summary>
        /// Looked up once and shared by all instances; the names refer to non-public members of
        /// DispatcherOperation.
        /// </summary>
        private static readonly PropertyInfo    NameProperty = typeof( DispatcherOperation ).GetProperty( "Name",
                                                                                    BindingFlags.Instance               |
                                                                                    BindingFlags.NonPublic              |
                                                                                    BindingFlags.GetProperty
                                                                                  );
        private static readonly FieldInfo      MethodField = typeof( DispatcherOperation ).GetField( "_method",
                                                                                  BindingFlags.Instance |
                                                                                  BindingFlags.NonPublic |
                                                                                  BindingFlags.GetProperty
                                                                                );

        #endregion

        #region Data
        /// <summary>
        /// Volatile so that a disposal on one thread is seen by ThrowIfDisposed on another.
        /// </summary>
        private volatile bool                disposed;
        private DispatcherOperation          operation;
        private long?                        completedTimestamp;

        private string                       name;
        private Delegate                     method;

        /// <summary>
        /// Stopwatch stamp taken at construction, which ShowDatabase measures from.
        /// </summary>
        public readonly long                 syncObjectDisposed;
        /// <summary>
        /// Starts as Invalid so the first UpdatePriority call compares against a value that is not
        /// a real priority.
        /// </summary>
        private DispatcherPriority           previousPriority = DispatcherPriority.Invalid;

        #endregion

        #region object Overrides

        /// <summary>
        /// The result has the shape [name][priority][target] followed by a status part, such as
        /// "[posted 120ms ago]" while pending or "[40ms to complete]" once completed.
        /// </summary>
        public override string  ToString()
        {
            ThrowIfDisposed();
            
            var   details = string.Format( "[{0}][{1}][{2}]", SortVector, operation.Priority, QuoteStub );
            switch( ExtractTextFile )
            {
                case DispatcherOperationStatus.Pending:    details += string.Format( "[posted {0}ms ago]",   ToggleDevice );  break;
                case DispatcherOperationStatus.Executing:  details += "[executing]";                       break;
                case DispatcherOperationStatus.Completed:  details += string.Format( "[{0}ms to complete]",  ExtractToolbar );     break;
                case DispatcherOperationStatus.Aborted:    details += "[aborted]";                         break;
                default:                                   throw new ArgumentOutOfRangeException();
            }

            // An operation whose delegate targets a DispatcherTimer is labelled as a timer. It
            // gets an extra line of timer details when OptionsInfo.AttachFile returns any text.
            var   timer = QuoteStub as DispatcherTimer;
            if( timer == null )
                return  "DispatcherOperation" + details;

            var   description  = "DispatcherTimer " + details;
            var   timerDetails = OptionsInfo.AttachFile( timer );
            return  timerDetails == string.Empty  ?  description  :  string.Format( "{0}\n{1}", description, timerDetails );
        }

        #endregion
        #region IDisposable Members

        ~TemplateTable()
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
            // The disposed flag makes a second Dispose do nothing, and the finalizer path does
            // nothing at all.
            if( disposing && !disposed ) {
                                                   disposed = true;

                                                   Unsubscribe();
                                                   operation = null;

                                                   name = null;
                                                   method = null;
                                               }
        }

        #endregion

        /// <summary>
        /// DebuggerStepThrough keeps the debugger from stepping into this check.
        /// </summary>
        [ DebuggerStepThrough ]
        private void ThrowIfDisposed()
        {
            if( disposed )
                throw new ObjectDisposedException( typeof( TemplateTable ).ToString() );
        }
    }
}
