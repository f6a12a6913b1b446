using System;
using System.Diagnostics;
using System.Timers;
using PRIRORA.UtilsLib;

using PRIRORA.Severity;

namespace PRIRORA.Diagnostics
{
    /// <summary>
    /// Calls <see cref="TextFileTable.ReduceDialog"/> on a table at a fixed interval.
    /// </summary>
    internal sealed class BookmarkSerializer : IDisposable
    {
        /// <summary>
        /// An object representing the source of events for logging in the Autoresetter.
        /// </summary>
        static readonly SeverityTraceSource _Trace = new SeverityTraceSource("AutoResetter");

        TextFileTable _Users;

        /// <summary>
        /// Default Timer Interval - 30 seconds.
        /// </summary>
        public static readonly TimeSpan generatorHeader = TimeSpan.FromSeconds( 30 );

        readonly System.Timers.Timer _Timer;
        bool _Enabled;
        DateTime? _LastReset;

        /// <summary>
        /// Initializes a new instance of the <see cref="BookmarkSerializer"/> class using the specified table.
        /// </summary>
        /// <remarks>
        /// <para>The timer is not started.</para>
        /// <para>The interval is <see cref="generatorHeader"/>.</para>
        /// </remarks>
        public BookmarkSerializer( TextFileTable users )
        {
            _Users = users;
            // Built from the _Interval field, which its initializer has already set to
            // generatorHeader (30 seconds) before this body runs. AutoReset keeps it firing every
            // interval until it is stopped.
            _Timer = new System.Timers.Timer( _Interval.TotalMilliseconds ) { AutoReset = true };
        }

        /// <summary>
        /// Gets or sets a Boolean determining whether the auto reset is enabled.
        /// </summary>
        public bool ExtractNetwork
        {
            get { return _Enabled; }
            set
            {
                // Repeating the current value does nothing, so Elapsed is never subscribed twice
                // and _LastReset is not restarted.
                if( _Enabled == value )
                    return;

                _Enabled = value;

                if( _Enabled )
                {
                    if( !_Timer.Enabled )
                    {
                        // The handler is attached only while enabled and detached on disable, so a
                        // stopped timer holds no reference back to this object.
                        _Timer.Elapsed += Timer_Elapsed;
                        _Timer.Start();
                        // Starts the countdown that RegisterToolbox reports from.
                        _LastReset = DateTime.Now;
                    }
                }
                else
                {
                    if( _Timer.Enabled )
                    {
                        _Timer.Elapsed -= Timer_Elapsed;
                        _Timer.Stop();
                        // Cleared so RegisterToolbox returns null while disabled.
                        _LastReset = null;
                    }
                }
            }
        }

        TimeSpan _Interval = generatorHeader;

        /// <summary>
        /// Gets or sets the time span between auto-resets.
        /// </summary>
        /// <remarks>
        /// The default is the <seealso cref="generatorHeader"/>.
        /// </remarks>
        public TimeSpan DisposeTemplate
        {
            get
            {
                return _Interval;
            }

            set
            {
                if( _Interval == value )
                    return;

                _Interval = value;

                // Applies at once even while running; System.Timers.Timer restarts its count when
                // Interval changes.
                _Timer.Interval = _Interval.TotalMilliseconds;
                if( _Timer.Enabled )
                    _LastReset = DateTime.Now;
            }
        }

        /// <summary>
        /// Gets the time span until the next reset.
        /// </summary>
        /// <remarks>
        /// <para>If <see cref="ExtractNetwork"/> is <see langword="false"/>, the value is <see langword="null"/>.</para>
        /// </remarks>
        public TimeSpan? RegisterToolbox
        {
            get
            {
                if(!ExtractNetwork)
                    return null;
                if( _LastReset == null )
                    return null;

                // Example: interval 30 s, last reset 12 s ago, gives 18 s. If a tick is late the
                // result can be negative.
                return _Interval - (DateTime.Now - _LastReset.Value);
            }
        }

        /// <summary>
        /// Performs the auto-reset.
        /// </summary>
        void ResetNow()
        {
            // Read once into a local so that a Dispose on another thread setting _Users to null
            // between the check and the call cannot cause a null dereference.
            TextFileTable form = _Users;

            if( form != null )
                form.ReduceDialog();

            // Restarts the countdown after each reset, even when there is no table.
            _LastReset = DateTime.Now;
        }

        /// <summary>
        /// Runs on a thread-pool thread. StoreCollection.FreeClient and CloseAction are paired in
        /// try/finally so CloseAction runs whether ResetNow succeeds or throws.
        /// </summary>
        private void Timer_Elapsed( object sender, ElapsedEventArgs e )
        {
            try
            {
                StoreCollection.FreeClient( "Timer_Elapsed" );

                ResetNow();
            }
            catch( Exception exc )
            {
                _Trace.TraceEvent( System.Diagnostics.TraceEventType.Error, 0, "Timer_Elapsed failed with {0}", exc );

                // Failures are logged and swallowed unless ProcessUtil.UncheckPage is set;
                // rethrowing from a timer callback can end the process.
                if( ProcessUtil.UncheckPage )
                    throw;
            }
            finally
            {
                StoreCollection.CloseAction();
            }
        }

        /// <summary>
        /// Cleans up any resources used.
        /// </summary>
        ~BookmarkSerializer()
        {
            // The finalizer touches no other objects, since they may already be finalized.
            Dispose( false );
        }

        /// <summary>
        /// Releases all resources used by the <see cref="BookmarkSerializer"/>.
        /// </summary>
        public void Dispose()
        {
            Dispose( true );
            GC.SuppressFinalize( this );
        }

        /// <summary>
        /// Releases the unmanaged resources used by the BookmarkSerializer and optionally releases the managed resource.
        /// </summary>
        /// <param name="disposing">True to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        void Dispose( bool disposing )
        {
            if( disposing )
            {
                // Going through the property stops the timer and detaches the handler.
                ExtractNetwork = false;
                _Timer.Dispose();
                _Users = null;
            }
        }
    }
}
