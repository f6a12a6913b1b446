/*
 * Compares the frame rate requested by the operator with the one reported by the
 * TimecodePortManager, and raises ActualAndRequestedDifferChanged when the outcome of that
 * comparison flips. Three inputs feed it: the manager's frame rate event, its valid-timecode event
 * and RequestedFrameRateChanged calls from the setting. Each input updates its field under one
 * shared lock and restarts a single five-second one-shot timer, so the comparison runs once the
 * inputs have been quiet for five seconds. A difference counts only while valid timecode is being
 * received. The event is raised on the timer's thread while the lock is held.
 */
using System;
using System.Diagnostics;
using System.Threading;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.TimecodeLib;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.TimecodeLib;
using PRIRORA.UtilsLib;

namespace PRIRORA.AudioServer.Settings
{
    /// <summary>
    /// Collects information from the hardware about the actual frame rate, compares this
    /// with the user-requested frame rate, and provides an event so that this can be displayed
    /// to the user.
    /// </summary>
    public class FrameRateComparer
    {
        private readonly SeverityTraceSource _myTraceSource =
            new SeverityTraceSource("FrameRateComparer");

        /// <summary>
        /// Debounce interval: every new input pushes the pending comparison this far into the
        /// future.
        /// </summary>
        private static readonly TimeSpan ReCheckTime = TimeSpan.FromSeconds(5);

        private Timer _reCheckTimer;
        /// <summary>
        /// Passed as the timer's state so that a callback can tell whether its timer is still the
        /// current one.
        /// </summary>
        private object _reCheckToken;
        /// <summary>
        /// Starts false, so nothing is reported as differing before the first comparison has run.
        /// </summary>
        private bool _requestedAndActualDiffer;
        private eFrameRate _requestedFrameRate;
        private eFrameRate _actualFrameRate;
        private bool _validTimecodeReceived;
        private readonly object _lock = new object();
        /// <summary>
        /// Backing delegate for the custom event below; it is read when the property raises the
        /// event.
        /// </summary>
        private EventHandler _requestedAndActualDifferChanged;

        /// <summary>
        /// Constructor for <see cref="FrameRateComparer"/>
        /// </summary>
        public FrameRateComparer()
        {
            // Register with FrameRateChangedEvent for the actual
            // frame rate detected.
            Singleton<TimecodePortManager>.Instance.FrameRateChangedEvent +=
                ActualFrameRateChangedListener;
            // Both subscriptions are made once per instance, in the constructor.
            Singleton<TimecodePortManager>.Instance.ValidTimecodeReceivedFromCurrentPortChanged +=
                ValidTimecodeReceivedFromCurrentPortListener;
        }

        /// <summary>
        /// The frame rate that the operator has selected on the rotorigin panel, or that was
        /// read from the persistent project settings.
        /// </summary>
        public eFrameRate RequestedFrameRate
        {
            get { return _requestedFrameRate; }
            private set { _requestedFrameRate = value; }
        }

        /// <summary>
        /// The frame rate detected by the Dante card
        /// </summary>        
        public eFrameRate ActualFrameRate
        {
            get { return _actualFrameRate; }
            private set { _actualFrameRate = value; }
        }

        public bool ValidTimecodeReceived
        {
            get { return _validTimecodeReceived; }
            private set { _validTimecodeReceived = value; }
        }

        /// <summary>
        /// Whether there is an error or warning condition requiring
        /// messages to be visible.
        /// </summary>
        public bool ActualAndRequestedDiffer
        {
            get { return _requestedAndActualDiffer; }
            private set
            {
                // Only a real change raises the event, so repeated comparisons with the same
                // outcome stay silent. The delegate is copied to a local first so that a
                // concurrent removal between the null check and the call cannot lead to a call on
                // null.
                if (value != _requestedAndActualDiffer)
                {
                    _requestedAndActualDiffer = value;
                    var requestedAndActualDifferChanged = _requestedAndActualDifferChanged;
                    requestedAndActualDifferChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Raised when the <see cref="ActualAndRequestedDiffer"/> property changes
        /// </summary>
        public event EventHandler ActualAndRequestedDifferChanged
        {
            // Lock-free add: combine the handler with a snapshot of the delegate and publish it
            // with CompareExchange, retrying while another thread changed the delegate in between.
            // The remove accessor follows the same loop with Delegate.Remove.
            add
            {
                var requestedAndActualDifferChanged = _requestedAndActualDifferChanged;
                EventHandler eventHandler;
                do
                {
                    eventHandler = requestedAndActualDifferChanged;
                    var value2 = (EventHandler)Delegate.Combine(eventHandler, value);
                    requestedAndActualDifferChanged =
                        Interlocked.CompareExchange(ref _requestedAndActualDifferChanged, value2, eventHandler);
                } while (requestedAndActualDifferChanged != eventHandler);
            }
            remove
            {
                var requestedAndActualDifferChanged = _requestedAndActualDifferChanged;
                EventHandler eventHandler;
                do
                {
                    eventHandler = requestedAndActualDifferChanged;
                    var value2 = (EventHandler)Delegate.Remove(eventHandler, value);
                    requestedAndActualDifferChanged =
                        Interlocked.CompareExchange(ref _requestedAndActualDifferChanged, value2, eventHandler);
                } while (requestedAndActualDifferChanged != eventHandler);
            }
        }

        private void ActualFrameRateChangedListener(object sender, CFrameRate e)
        {
            lock (_lock)
            {
                // A null frame rate from the manager is recorded as FrameRateUnknown, which
                // differs from any requested rate other than FrameRateUnknown.
                ActualFrameRate = (e != null) ? e.ToEnum() : eFrameRate.FrameRateUnknown;
                _myTraceSource.TraceEvent(TraceEventType.Information, 0, 
                    $"ActualFrameRateChangedListener got frame rate change to {ActualFrameRate}");              
                _ScheduleComparison();
            }
        }

        private void ValidTimecodeReceivedFromCurrentPortListener(object sender, BoolValueEventArgs e)
        {
            lock (_lock)
            {
                ValidTimecodeReceived = e.BoolValue;
                _myTraceSource.TraceEvent(TraceEventType.Information, 0,
                    $"ValidTimecodeReceivedFromCurrentPortListener ValidTimecodeReceived is now {ValidTimecodeReceived}");
                _ScheduleComparison();
            }
        }

        /// <summary>
        /// Called to notify the <see cref="FrameRateComparer"/> of the requested frame rate
        /// </summary>
        /// <param name="eFrameRate"></param>
        public void RequestedFrameRateChanged(eFrameRate eFrameRate)
        {
            lock (_lock)
            {
                // Asking for the same rate again does not restart the timer, so a repeated request
                // cannot postpone a pending comparison.
                if (eFrameRate != RequestedFrameRate)
                {
                    RequestedFrameRate = eFrameRate;
                    _myTraceSource.TraceEvent(TraceEventType.Information, 0, 
                        $"RequestedFrameRateChanged to {RequestedFrameRate}");
                    _ScheduleComparison();
                }
            }
        }

        private void _ScheduleComparison()
        {
            // Disposing the previous timer stops it from firing later. A callback that is already
            // running still carries the old token.
            _reCheckTimer?.Dispose();

            _reCheckToken = new object();
            // A due time of five seconds with a zero period makes the timer fire only once.
            _reCheckTimer = new Timer(CompareActualAndRequested, _reCheckToken, ReCheckTime, TimeSpan.Zero);
        }

        private void CompareActualAndRequested(object dummy)
        {
            try
            {
                ThreadManager.AddAndSetDebugName(nameof(FrameRateComparer) + "." + 
                    nameof(CompareActualAndRequested));
                lock (_lock)
                {
                    // Example: different rates with valid timecode gives true. When timecode
                    // stops, the result is false whatever the rates, so a missing signal is not
                    // reported as a mismatch.
                    ActualAndRequestedDiffer = !ActualFrameRate.Equals(RequestedFrameRate) 
                        && ValidTimecodeReceived;
                }
                // The finally block below still runs after this return.
                return;
            }
            catch (Exception ex)
            {
                // An exception here is only logged; the stored outcome then keeps its previous
                // value.
                _myTraceSource.TraceEvent(TraceEventType.Error, 0, "{0} threw {1}", 
                    nameof(CompareActualAndRequested), ex);
            }
            finally
            {
                lock (_lock)
                {
                    // Only the callback whose token is still current clears the timer, so a stale
                    // callback from a replaced timer leaves the newer timer running.
                    if (dummy == _reCheckToken)
                    {
                        _reCheckTimer?.Dispose();
                        _reCheckTimer = null;
                    }
                }
                ThreadManager.ClearDebugName();
            }
        }
    }
}
