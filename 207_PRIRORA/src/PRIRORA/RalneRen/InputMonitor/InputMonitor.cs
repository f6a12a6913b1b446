/*
 * Turns the shared inactivity time into an enum state for one input source. A 500 ms timer reads
 * InputInactivityCounter and walks the states from highest to lowest value. It picks the first
 * state whose registered timeout has been exceeded, falling back to default(TEnum), and publishes
 * the result only when it changes. Per-state timeouts come from InputTimeControl instances, and
 * any new timeout value resets the counter. The manager's enabled LED switches monitoring: off
 * stops the timer, while on resets the counter and restarts it.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.RalneRen;

namespace PRIRORA.RalneRen.InputMonitor
{
    public abstract class InputMonitor<TEnum> where TEnum : struct, Enum
    {
        private readonly string _name;
        private readonly InputInactivityCounter _inputInactivityCounter;
        private const int TimerIntervalMs = 500; // 0.5 second
        private readonly Timer _outputTimer;
        /// <summary>
        /// Enum.GetValues returns values sorted by underlying value, so reversing puts the highest
        /// first; the LINQ query is evaluated again on each loop.
        /// </summary>
        private readonly IEnumerable<TEnum> _orderedStates;

        /// <summary>
        /// Starts at default(TEnum), matching the published function's initial value, so nothing is
        /// sent until another state is chosen.
        /// </summary>
        private TEnum _currentState;
        private bool _enabled = true;
        private readonly ReadonlyEnumAssignerFunction<TEnum> _currentInputMonitorState;
        /// <summary>
        /// States without an entry are never chosen by the timer; only the default fallback can
        /// stand in for them.
        /// </summary>
        private readonly Dictionary<TEnum, InputTimeControl> _stateTimeInfos = new Dictionary<TEnum, InputTimeControl>();

        protected InputMonitor(InputInactivityCounter inactivityCounter, HibernationSource hibernationSource)
        {
            PriroraAssert.Assert(inactivityCounter != null, "TileScreenSaverMonitor provied null InputInactivityCounter parameter");
            _name = typeof(TEnum).Name;
            _inputInactivityCounter = inactivityCounter;

            //If the framework is controlroom core family, the monitor function is taken from paging
            var location = Options.Options.IsControlRoomCoreFamily ? AssignerFunctionLocation.Here : AssignerFunctionLocation.Here;

            // The timer runs from construction, and _enabled starts true, so updates begin before
            // any enabled LED value arrives.
            _outputTimer = new Timer(UpdateOutput, null, TimerIntervalMs, TimerIntervalMs);
            _orderedStates = Enum.GetValues(typeof (TEnum)).Cast<TEnum>().Reverse();

            _currentInputMonitorState = new ReadonlyEnumAssignerFunction<TEnum>($"InputMonitor.{hibernationSource}.{_name}", AssignerRegularity.PerConsole, 0, 0, default(TEnum));
            var monitorControl = new EventAssignerControl("InputMonitor." + _name, AssignerRegularity.PerConsole, 0, 0);
            monitorControl.DisplayChanged += InputMonitorEnabledChanged;
            // This name must match the one InputManager gives its enabled LED, which is built from
            // the enumName passed to that manager.
            Assigner.TheAssigner.AssignById(monitorControl, new NetworkFunctionId($"InputManager.{_name}.InputMonitorEnabledLed", AssignerRegularity.PerConsole, 0, 0, location));
        }

        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("InputMonitor." + typeof(TEnum).Name, SourceLevels.Warning);

        /// <summary>
        /// Register a functionId that will provide input time information for a given state
        /// </summary>
        public void RegisterInputTimeFunctionForState(TEnum enumState, NetworkFunctionId networkFunctionId)
        {
            // Each display on this control resets the inactivity count, so changing a timeout
            // restarts the idle period.
            var timeConverter = new InputTimeControl($"InputMonitor.{_name}.{enumState}.TimeCtrl", AssignerRegularity.PerConsole, 0, 0, _inputInactivityCounter.ResetInactivityCount);
            Assigner.TheAssigner.AssignById(timeConverter, networkFunctionId);
            // Registering the same state again replaces the stored control.
            _stateTimeInfos[enumState] = timeConverter;
        }

        private void InputMonitorEnabledChanged(object sender, ValueEventArgs e)
        {
            var ledValueEventArgs = e as LedValueEventArgs;
            if (ledValueEventArgs == null)
            {
                s_trace.TraceEvent(TraceEventType.Warning, 0, $"InputMonitor enabled received unexpected args {e}, expected Led Args");
                return;
            }

            var newEnabledState = !(ledValueEventArgs.LedStatus == LedStatus.Off);
            s_trace.TraceEvent(TraceEventType.Information, 0, $"InputMonitor enabled set to {ledValueEventArgs.LedStatus} currently {_enabled}");

            // Only transitions act; a repeated value leaves the timer as it is.
            if (_enabled != newEnabledState)
            {
                s_trace.TraceEvent(TraceEventType.Information, 0, $"InputMonitor enabled set to {ledValueEventArgs.LedStatus}");
                if (newEnabledState)
                {
                    // The counter keeps running while monitoring is off, so it is reset before the
                    // timer restarts; otherwise the first tick could jump straight to a high
                    // state.
                    _inputInactivityCounter.ResetInactivityCount();
                    _outputTimer.Change(TimerIntervalMs, TimerIntervalMs);
                    _enabled = true;
                }
                else
                {
                    _outputTimer.Change(Timeout.Infinite, Timeout.Infinite);
                    _enabled = false;
                }
            }
        }

        /// <summary>
        /// Callback on timer which works out which state to display based on input timers
        /// </summary>
        private void UpdateOutput(object data)
        {
            try
            {
                ThreadManager.AddAndSetDebugName($"InputMonitor.{_name}.TimerCallback");
                // Guards callbacks that were already queued when the timer was stopped.
                if (!_enabled)
                    return; //Monitoring is turned off, so don't do any work

                var currentInactivityMs = _inputInactivityCounter.CurrentInactivityTimeMs();
                var currentState = default(TEnum);
                //Iterate states in order from max-> min
                foreach (var enumState in _orderedStates)
                {
                    var maxInputMonitorInterval = InputTimeForState(enumState);
                    // The test is strictly greater: with a 60000 ms timeout, 60000 ms of
                    // inactivity keeps the lower state, and the next tick at 60500 ms selects this
                    // one. A null timeout skips the state.
                    if (maxInputMonitorInterval != null && currentInactivityMs > maxInputMonitorInterval)
                    {
                        currentState = enumState;
                        break;
                    }
                }

                //Set the function
                if (!_currentState.Equals(currentState))
                {
                    s_trace.TraceEvent(TraceEventType.Verbose, 0, $"Updating screensaver to {currentState}");
                    _currentState = currentState;
                    _currentInputMonitorState.SendEnumValueToDisplays(currentState);
                }
            }
            catch (Exception ex)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "Unhandled exception in ActivityTimerCallback: {0}", ex);
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                    throw;
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Returns the input time set for the given state
        /// </summary>
        private int? InputTimeForState(TEnum enumState)
        {
            InputTimeControl temp;
            if (_stateTimeInfos.TryGetValue(enumState, out temp))
            {
                // Null while the control's input is invalid or no real value is held.
                return temp.Output;
            }

            return null;
        }
    }
}
