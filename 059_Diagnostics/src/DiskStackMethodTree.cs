/*
 * Calls Reset on a wrapped IResettable on a repeating System.Timers.Timer, every 30 seconds unless
 * the interval is changed. Setting OrderToolbar to true attaches the Elapsed handler, starts the
 * timer and stamps _lastReset; setting it to false detaches, stops and clears the stamp. Each tick
 * runs on a timer thread, calls the wrapped object's Reset and re-stamps _lastReset. JoinView uses
 * that stamp to report the time left before the next reset. Dispose stops the timer and drops the
 * wrapped reference.
 */
using PRIRORA.Diagnostics;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System;
using System.Diagnostics;
using System.Timers;

namespace PRIRORA.Diagnostics
{
    internal sealed class DiskStackMethodTree : IDisposable
    {
        private static readonly SeverityTraceSource Trace = new SeverityTraceSource("AutoResetter");

        public static readonly TimeSpan childWrapper = TimeSpan.FromSeconds(30);

        private IResettable _resettable;

        /// <summary>
        /// AutoReset true makes the timer fire every interval until it is stopped, rather than
        /// once.
        /// </summary>
        private readonly System.Timers.Timer _resetTimer;
      
        private bool _started;

        private DateTime? _lastReset;

        private TimeSpan _resetTimespan = childWrapper;

        public DiskStackMethodTree(IResettable resettable)
        {
            this._resettable = resettable;
            _resetTimer = new System.Timers.Timer(_resetTimespan.TotalMilliseconds) {AutoReset = true};
        }

        public bool OrderToolbar
        {
            get {
                return _started;
            }
            set
            {
                // Returning early on an unchanged value keeps the Elapsed handler from being
                // attached twice or detached when it was never attached.
                if(_started == value) {
                    return;
                }

                _started = value;

                if (_started) {
                    if(!_resetTimer.Enabled) {
                        _resetTimer.Elapsed += Timer_Elapsed;
                        _resetTimer.Start();
                        _lastReset = DateTime.Now;
                    }
                }
                else {
                    if(_resetTimer.Enabled) {
                        _resetTimer.Elapsed -= Timer_Elapsed;
                        _resetTimer.Stop();
                        _lastReset = null;
                    }
                }
            }
        }

        public TimeSpan CopyConnection
        {
            get { return _resetTimespan; }
            set
            {
                if(_resetTimespan == value) {
                    return;
                }

                _resetTimespan = value;

                // Setting Interval on a System.Timers.Timer restarts its count, so the next reset
                // is a full new interval away; _lastReset is moved to now while running.
                _resetTimer.Interval = _resetTimespan.TotalMilliseconds;
                if(_resetTimer.Enabled) {
                    _lastReset = DateTime.Now;
                }
            }
        }

        /// <summary>
        /// Returns null while stopped or before the first stamp. Example: with a 30 s interval and
        /// a reset 12 s ago it returns 18 s; a late tick can make it negative.
        /// </summary>
        public TimeSpan? JoinView
        {
            get {
                if(!OrderToolbar) {
                    return null;
                }
                if(_lastReset == null) {
                    return null;
                }

                System.DateTime lastReset = (System.DateTime)_lastReset;
                return CopyConnection - (DateTime.Now - lastReset);
            }
        }

        private void Reset()
        {
            // The field is read once into a local, so a Dispose that sets it to null between the
            // check and the call does not change which value is used.
            var resettable = _resettable;
            if(resettable != null) resettable.Reset();
            _lastReset = DateTime.Now;
        }

        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try {
                ThreadManager.AddAndSetDebugName("Timer_Elapsed");
                Reset();
                return;
            } catch(Exception ex) {
                // Exceptions are logged and then swallowed, unless
                // ProcessUtil.UnhandledExceptionsTerminateProcess is set, in which case they
                // propagate out of the timer callback; the debug name is cleared in finally either
                // way.
                Trace.TraceEvent(TraceEventType.Error, 0, "Timer_Elapsed failed with {0}", ex);
                if(PRIRORA.UtilsLib.ProcessUtil.UnhandledExceptionsTerminateProcess) {
                    throw;
                }
            }finally {
                ThreadManager.ClearDebugName();
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        private void Dispose(bool disposing)
        {
            if(disposing) {
                // Going through the OrderToolbar setter detaches the handler and stops the timer
                // before the timer is disposed.
                OrderToolbar = false;
                _resetTimer.Dispose();
                _resettable = null;
            }
        }
    }
}
