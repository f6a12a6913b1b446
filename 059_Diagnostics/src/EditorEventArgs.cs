/*
 * Calls a reset on a target object at a fixed period using a System.Timers.Timer, and reports how
 * long remains until the next call. Setting the enabled flag attaches the Elapsed handler and
 * starts the timer, or detaches the handler and stops it. Setting the interval updates the timer
 * in place. Each reset, and each start or restart of the countdown, records the current time so
 * that the remaining time can be derived. Dispose turns auto-reset off and drops the target.
 */
using System;
using System.Timers;

using Timer = System.Timers.Timer;

namespace PRIRORA.Diagnostics
{
    internal sealed class EditorEventArgs : IDisposable
    {
        #region Constants
        /// <summary>
        /// Default interval, applied through the interval field's initialiser.
        /// </summary>
        public static readonly TimeSpan   queryID = TimeSpan.FromSeconds( 30 );

        #endregion
        #region Constructors
        public EditorEventArgs( NodeSite resetTarget )
        {
            this.resetTarget = resetTarget;

            // The field initialiser has already set interval to 30 seconds, so the timer gets that
            // period. AutoReset makes it fire repeatedly rather than once. The timer is created
            // stopped.
            var   autoResetTimer  = new Timer( interval.TotalMilliseconds ) {AutoReset=true};

            timer = autoResetTimer;
        }

        #endregion
        #region Properties
        public bool     UncheckAction
        {
            get {
                    return isEnabled;
                }

            set {
                    // Assigning the current value does nothing, which keeps the handler from being
                    // attached twice.
                    if( isEnabled == value )
                        return;

                    isEnabled = value;

                    if( isEnabled ) {
                                        // The timer's own state is checked as well, so the handler
                                        // is attached only when the timer is actually stopped.
                                        if( !timer.Enabled ) {
                                                                        timer.Elapsed += OnTimerElapsed;
                                                                        timer.Start();

                                                                        lastResetTime = DateTime.Now;
                                                                    }
                                    }
                    else {
                                        if( timer.Enabled ) {
                                                                        timer.Elapsed -= OnTimerElapsed;
                                                                        timer.Stop();

                                                                        // Cleared so that SearchComponent has no stale reset
                                                                        // time to compute from.
                                                                        lastResetTime = null;
                                                                   }
                                    }
                }
        }
        public TimeSpan ExitXmlFile
        {
            get {
                    return interval;
                }
            set {
                    if( interval == value )
                        return;

                    interval = value;

                    // Changing the interval on a running timer restarts its countdown, so
                    // lastResetTime is updated to match.
                    timer.Interval = interval.TotalMilliseconds;
                    if( timer.Enabled )
                        lastResetTime = DateTime.Now;
                }
        }

        /// <summary>
        /// Time until the next reset, computed as the interval minus the time since the last reset;
        /// a 30 s interval with the last reset 12 s ago gives 18 s. It is null while disabled or
        /// when no reset time is recorded.
        /// </summary>
        public TimeSpan?    SearchComponent
        {
            get {
                    return  UncheckAction  ?   lastResetTime.HasValue   ?   ( ExitXmlFile - ( DateTime.Now - lastResetTime.Value ) )
                                                                    :   ( TimeSpan?   )null
                                           :   null;
                }
        }

        #endregion
        #region Methods
        /// <summary>
        /// Runs on the timer's Elapsed callback, which comes on a thread-pool thread because no
        /// SynchronizingObject is set. The target is copied to a local first, so a concurrent
        /// Dispose that nulls the field can't take effect between the null check and the call.
        /// </summary>
        private void    AutoReset()
        {
            NodeSite   target  = resetTarget;
            if( target != null )
                target.QuoteStub();

            // Moves the reference point for SearchComponent forward, in step with the timer's
            // repeat.
            lastResetTime = DateTime.Now;
        }

        #endregion
        #region IDisposable Members

        ~EditorEventArgs()
        {
            Dispose( false );
        }

        public void  Dispose()
        {
                   Dispose( true );
            GC.SuppressFinalize( this );
        }

        /// <summary>
        /// Only explicit disposal does any work; on the finalizer path disposing is false and
        /// nothing is touched.
        /// </summary>
        private void    Dispose( bool disposing )
        {
            if( disposing ) {
                            // Going through the property detaches the handler and stops the timer,
                            // exactly as switching it off does.
                            UncheckAction = false;

                            resetTarget = null;
                          }
        }

        #endregion
        #region Callbacks
        private void  OnTimerElapsed( object sender, ElapsedEventArgs e )
        {
            AutoReset();
        }

        #endregion
        #region Data
        private NodeSite                    resetTarget;
        private readonly Timer            timer;
        private bool                      isEnabled;
        private DateTime?                 lastResetTime;
        private TimeSpan                  interval = queryID;

        #endregion
    }
}
