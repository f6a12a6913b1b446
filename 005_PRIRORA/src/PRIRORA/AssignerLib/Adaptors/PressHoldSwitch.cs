/*
 * Wraps an existing function so that a press only reaches it once the switch has been held for a
 * set time. A hidden Control is assigned to the original function's id; the control receives that
 * function's prepare data and LED values and passes them on to the new hold Function, so the hold
 * switch shows the original's state. Switch input to the hold Function is filtered by Input and
 * forwarded through the control. A PrePress records the time, a Press either passes through, is
 * replaced by an On or Off, or arms a one-shot timer for the remaining hold time, and a Release
 * cancels the timer. Dispose releases the timer.
 */
using System;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.AssignerLib.Adaptors
{
    /// <summary>
    /// Adds Press-hold switching functionality to an originating function. A switch when held for a user specified
    /// time is detected and a Css "Held" function is then engaged.
    /// 
    /// If shortPressOff is true and the original function is lit, the switch sends a switch off instead.
    /// If shortPressOn is true and the original function is not lit, the switch sends a switch on instead.
    /// </summary>
    public class PressHoldSwitch : IDisposable
    {
        /// <summary>
        /// Hidden socket for the original function to connect to.
        /// </summary>
        private readonly Control control;

        /// <summary>
        /// The held function.
        /// </summary>
        private readonly Function holdFunction;

        /// <summary>
        /// Checked first on each Press, so it wins over shortPressOn and over the hold timing.
        /// </summary>
        private readonly bool shortPressOff;

        private readonly bool shortPressOn;
        /// <summary>
        /// True only when no hold legends were given; the control's Prepare then copies the
        /// original function's legends onto the hold function.
        /// </summary>
        private readonly bool passLegendsThrough;
        /// <summary>
        /// Null until the first LED value arrives, and while it is null neither short-press branch
        /// in Input can apply.
        /// </summary>
        private PRIRORA.NetworkTypes.LedValueEventArgs lastLedValue;

        public PressHoldSwitch(string originalFunctionName, AssignerRegularity originalFunctionRegularity, int originalFunctionRegular, int originalFunctionIndex, string holdSwitchFunctionName, bool shortPressOff = false, bool shortPressOn = false, string[] holdSwitchFunctionLegends = null, int? msHoldDuration = null)
            : this(new NetworkTypes.FunctionId(originalFunctionName, originalFunctionRegularity, originalFunctionRegular, originalFunctionIndex), holdSwitchFunctionName, shortPressOff, shortPressOn, holdSwitchFunctionLegends, msHoldDuration)
        {
        }

        public PressHoldSwitch(string originalFunctionName, AssignerRegularity originalFunctionRegularity, int originalFunctionRegular, int originalFunctionIndex, AssignerFunctionLocation originalFunctionLocation, string holdSwitchFunctionName, bool shortPressOff = false, bool shortPressOn = false, string[] holdSwitchFunctionLegends = null, int? msHoldDuration = null)
            : this(new NetworkFunctionId(originalFunctionName, originalFunctionRegularity, originalFunctionRegular, originalFunctionIndex, originalFunctionLocation), holdSwitchFunctionName, shortPressOff, shortPressOn, holdSwitchFunctionLegends, msHoldDuration)
        {
        }

        /// <summary>
        /// Connect to an existing Css function adding the ability to switch if it's held down.
        /// </summary>
        /// <param name="originalFunctionId">The id of the original Css function</param>
        /// <param name="holdSwitchFunctionName">A name for an new Css function that is switched when the original function is held.</param>
        /// <param name="shortPressOff">True if a press while the original function is lit should switch the original function off.</param>
        /// <param name="shortPressOn">True if a press while the original function is not lit should switch the original function on.</param>
        /// <param name="holdSwitchFunctionLegends">Optional list of legends to use. If left default, the original function legends are copied.</param>
        /// <param name="msHoldDuration">Optional milliseconds before a switch is recognised as being held. Leave null to use the default 500ms</param>
        public PressHoldSwitch(FunctionId originalFunctionId, string holdSwitchFunctionName, bool shortPressOff = false, bool shortPressOn = false, string[] holdSwitchFunctionLegends = null, int? msHoldDuration = null)
        {
            this.shortPressOff = shortPressOff;
            this.shortPressOn = shortPressOn;
            // Note the test is on the argument, not on the merged legends, so DefaultLegends still
            // count as "pass through".
            this.passLegendsThrough = holdSwitchFunctionLegends == null;
            var legends = holdSwitchFunctionLegends ?? DefaultLegends;
            string pressHoldSwitchControlName = holdSwitchFunctionName + ".PressHoldSwitchControl";

            // The control and hold function both exist before AssignById runs, because the
            // control's Display and Prepare callbacks reach into holdFunction.
            this.control = new Control(pressHoldSwitchControlName,
                                       originalFunctionId.Regularity,
                                       originalFunctionId.Regular,
                                       originalFunctionId.Index,
                                       this);
            this.holdFunction = new Function(holdSwitchFunctionName,
                                             originalFunctionId.Regularity,
                                             originalFunctionId.Regular,
                                             originalFunctionId.Index,
                                             this,
                                             legends, 
                                             msHoldDuration);

            Assigner.TheAssigner.AssignById(this.control, originalFunctionId);
        }

        private static readonly SeverityTraceSource Tracer = new SeverityTraceSource("PressHoldSwitch");
        private static readonly string[] DefaultLegends = { "----" };

        public bool PassLegendsThrough
        {
            get
            {
                return this.passLegendsThrough;
            }
        }

        public AssignerFunction HoldAssignerFunction
        {
            get
            {
                return this.holdFunction;
            }
        }

        /// <summary>
        /// Keeps the latest LED state for the short-press checks in Function.Input, then mirrors it
        /// onto the hold function's displays.
        /// </summary>
        protected void ControlDisplayValueChanged(PRIRORA.NetworkTypes.LedValueEventArgs ledValueEventArgs)
        {
            this.lastLedValue = ledValueEventArgs;
            this.holdFunction.SendToDisplays(ledValueEventArgs);
        }

        /// <summary>
        /// Only the hold function is disposed here, which stops its timer; there is no finalizer,
        /// so the flag is false only for a derived caller.
        /// </summary>
        protected virtual void Dispose(bool canDisposeManagedResources)
        {
            if (canDisposeManagedResources)
            {
                this.holdFunction?.Dispose();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        private class Control : AssignerControl
        {
            private readonly PressHoldSwitch owner;
            public Control(string name, PRIRORA.NetworkTypes.AssignerRegularity regularity, int regular, int index, PressHoldSwitch owner)
                : base(name, regularity, regular, index)
            {
                this.owner = owner;
            }

            public override void Display(ValueEventArgs e)
            {
                var valueEventArgs = e as PRIRORA.NetworkTypes.LedValueEventArgs;
                if (valueEventArgs == null)
                {
                    PressHoldSwitch.Tracer.TraceEvent(
                        System.Diagnostics.TraceEventType.Error, 
                        0,
                        "PressHoldSwitch.Control Display() called but ValueEventArgs ({0}) isn't correct type ({1})",
                        e.GetType(),
                        typeof(PRIRORA.NetworkTypes.LedValueEventArgs));
                }
                else
                {
                    this.owner.ControlDisplayValueChanged(valueEventArgs);
                }
            }

            /// <summary>
            /// Legends are passed only when PassLegendsThrough is true; otherwise the hold function
            /// keeps the legends given to the constructor.
            /// </summary>
            public override void Prepare(PRIRORA.NetworkTypes.PrepareEventArgs e) => HelperFunctions.PassOnPrepareData(e, this.owner.holdFunction, this.owner.PassLegendsThrough, true, true, true);
        }

        private class Function : AssignerFunction, IDisposable
        {
            private const int DefaultHoldDurationMs = 500;

            private readonly PressHoldSwitch owner;

            private readonly System.Threading.Timer heldTimer;
            /// <summary>
            /// Environment.TickCount taken at the last PrePress; reset to null on Release, so a
            /// later Press with no PrePress is timed from zero.
            /// </summary>
            private int? pressedTickCount;

            /// <summary>
            /// Surface of the press that armed the timer; the timer callback reuses it because the
            /// callback has no event of its own.
            /// </summary>
            private short heldSurfaceId;
            private readonly int holdDurationMs;

            public Function(string name, PRIRORA.NetworkTypes.AssignerRegularity regularity, int regular, int index, PressHoldSwitch owner, string[] legends, int? msHoldDuration)
                : base(name, regularity, regular, index, DisplayAs.DisplayAsSwitch, null, InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet, true)
            {
                this.owner = owner;
                this.holdDurationMs = msHoldDuration ?? Function.DefaultHoldDurationMs;
                // Built with only a callback, so it has no due time and stays idle until Change
                // arms it.
                this.heldTimer = new System.Threading.Timer(new System.Threading.TimerCallback(this.HeldTimerCallback));
                this.AddLegends(legends);
            }

            protected internal override void Input(ValueEventArgs e)
            {
                var valueEventArgs = e as SwitchValueEventArgs;
                if (valueEventArgs == null)
                {
                    PressHoldSwitch.Tracer.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                                     "PressHoldSwitch.Function.Input() called, but value isn't SwitchValueEventArgs");
                    return;
                }

                PressHoldSwitch.Tracer.TraceEvent(
                    System.Diagnostics.TraceEventType.Verbose, 
                    0,
                    "Adaptor function received input {0}", 
                    valueEventArgs.SwitchValue);
                // PrePress, Press and Release drive the hold timing; every other switch value is
                // forwarded unchanged.
                switch (valueEventArgs.SwitchValue)
                {
                    case PRIRORA.NetworkTypes.SwitchEventType.PrePress:
                        // The PrePress is still forwarded; only the Press is held back.
                        this.pressedTickCount = System.Environment.TickCount;
                        this.SendToOriginal(valueEventArgs);
                        break;

                    case PRIRORA.NetworkTypes.SwitchEventType.Press:
                        // The int subtraction wraps when TickCount rolls over and the cast to uint
                        // gives the forward distance; with no recorded PrePress the elapsed time
                        // is 0, so the Press waits the full hold duration.
                        var elapsedMs = (uint)(this.pressedTickCount != null ? System.Environment.TickCount - ((int)this.pressedTickCount) : 0);
                        // With shortPressOff set and the original lit (any status but Off), the
                        // press turns it off at once, with no hold timing.
                        if (owner.shortPressOff && this.owner.lastLedValue != null && this.owner.lastLedValue.LedStatus != LedStatus.Off)
                        {
                            this.SendToOriginal(new SwitchValueEventArgs(PRIRORA.NetworkTypes.SwitchEventType.Off, valueEventArgs.SurfaceId));
                        }
                        else if (owner.shortPressOn && this.owner.lastLedValue != null && this.owner.lastLedValue.LedStatus == LedStatus.Off)
                        {
                            this.SendToOriginal(new SwitchValueEventArgs(PRIRORA.NetworkTypes.SwitchEventType.On, valueEventArgs.SurfaceId));
                        }
                        else if (elapsedMs > this.holdDurationMs)
                        {
                            // The switch has already been down longer than the hold time (for
                            // example PrePress at tick 1000, Press at 1600, 600 > 500), so the
                            // Press is forwarded now.
                            this.SendToOriginal(valueEventArgs);
                        }
                        else
                        {
                            this.heldSurfaceId = valueEventArgs.SurfaceId;
                            // Arms a one-shot timer for the rest of the hold time: PrePress at
                            // tick 1000 and Press at 1200 with 500 ms gives a due time of 300 ms;
                            // a Release before then cancels it and no Press is sent.
                            this.heldTimer.Change(Math.Max(this.holdDurationMs - elapsedMs, 0), -1);
                        }
                        break;
                    
                    case PRIRORA.NetworkTypes.SwitchEventType.Release:
                        // Disarms any pending hold timer before the Release is forwarded, so a
                        // short press never produces the delayed Press.
                        this.heldTimer.Change(-1, -1);
                        this.pressedTickCount = null;
                        this.SendToOriginal(valueEventArgs);
                        break;
                    
                    default:
                        this.SendToOriginal(valueEventArgs);
                        break;
                }
            }

            /// <summary>
            /// Runs on a thread-pool thread when the hold time expires and sends a Press for the
            /// stored surface to the original function.
            /// </summary>
            private void HeldTimerCallback(object state)
            {
                try
                {
                    ThreadManager.AddAndSetDebugName("SwitchHeldTimerCallback");
                    
                    var heldEventArgs = new SwitchValueEventArgs(PRIRORA.NetworkTypes.SwitchEventType.Press, this.heldSurfaceId);
                    this.SendToOriginal(heldEventArgs);
                }
                catch (Exception exception)
                {
                    PressHoldSwitch.Tracer.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "SwitchHeldTimerCallback: Failed with {0}", exception);
                    // Rethrowing lets the exception go unhandled on the timer thread; otherwise it
                    // is only traced and the timer stays usable.
                    if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                    {
                        throw;
                    }

                    // And continue
                }
                finally
                {
                    ThreadManager.ClearDebugName();
                }
            }
                
                /// <summary>
                /// Every event to the original function goes through the hidden control, which the
                /// assigner connected to the original function's id.
                /// </summary>
                private void SendToOriginal(PRIRORA.NetworkTypes.SwitchValueEventArgs switchValueEventArgs)
                {
                    PressHoldSwitch.Tracer.TraceEvent(
                        System.Diagnostics.TraceEventType.Verbose, 
                        0,
                        "Adaptor sending {0} to underlying function via control", 
                        switchValueEventArgs.SwitchValue);
                    this.owner.control.Send(switchValueEventArgs);
                }

            /// <summary>
            /// Disposing the timer stops any pending hold callback.
            /// </summary>
            protected virtual void Dispose(bool disposing)
            {
                if (disposing)
                {
                    this.heldTimer?.Dispose();
                }
            }

            public void Dispose()
            {
                this.Dispose(true);
                GC.SuppressFinalize(this);
            }
        }
    }
}
