/*
 * Turns one push switch on a tile into up to five assigner controls: single press, press and hold,
 * double tap, triple tap, and double tap then hold. It picks which control receives a press by
 * timing the press and release pattern. Raw switch states enter HandleEvent, which counts presses
 * and releases and starts one-shot timers. The timer callbacks and later releases settle the
 * gesture and call Activate, which sends Press to the chosen control, and Deactivate, which sends
 * a Hold event and resets the counts. pressCount, releaseCount and activeControl are shared with
 * timer threads under syncRoot, and prepare and display values of the displayed control go to the
 * LED handler and any external displayer.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.AssignerLib;
using PRIRORA.UtilsLib;

namespace PRIRORA.USBTiles
{
    /// <summary>
    /// Implements IHandlesTileInput so the switch can call HandleEvent; Dispose releases the three
    /// timers.
    /// </summary>
    public class PressModesAssignerControlCreator : IHandlesTileInput, global::USBTiles.QueueSetConditionSet, IDisposable
    {
        /// <summary>
        /// SinglePress is zero, so HasFlag(Modes.SinglePress) is true for every value; the code
        /// tests modes == Modes.SinglePress to mean no secondary gesture is enabled.
        /// </summary>
        [Flags]
        public enum Modes
        {
            SinglePress = 0x00,

            PressHold = 0x01,
            DoubleTap = 0x02,
            TripleTap = 0x04,
            DoubleTapHold = 0x08,
        }

        /// <summary>
        /// Milliseconds after the first press at which DoubleTapTimerCallback settles a lone press
        /// as single; a second press must come before then to count as a double tap.
        /// </summary>
        private const int DoubleTapDelay = 500;
        /// <summary>
        /// Milliseconds after the first press at which TripleTapTimerCallback settles one or two
        /// presses; a third press inside this window activates the triple tap control directly.
        /// </summary>
        private const int TripleTapDelay = 550;

        /// <summary>
        /// Press-hold durations in milliseconds, cast to int for the press-hold timer; the same
        /// timer, restarted on the second press, also times double tap then hold.
        /// </summary>
        public enum DelayTimes
        {
            Short = 600,
            Medium = 900,
            Long = 1200,
        }

        private const DelayTimes DefaultPressHoldTime = DelayTimes.Medium;
        /// <summary>
        /// Always created; it takes plain presses and is the control shown whenever no secondary
        /// control is active.
        /// </summary>
        private readonly ModeControl singlePressControl; // single press
                                                         // secondary behaviors
        private readonly ModeControl pressHoldControl; // initial press hold
        /// <summary>
        /// Each secondary control stays null unless its flag is set in the constructor, and every
        /// use below tests that flag first.
        /// </summary>
        private readonly ModeControl doubleTapControl; // double tap
        private readonly ModeControl tripleTapControl; // triple tap
        private readonly ModeControl doubleTapHoldControl; // double tap followed by holding
        /// <summary>
        /// Single press first, then each enabled secondary control in flag order; used to send the
        /// start event to all controls and to check assignment.
        /// </summary>
        private readonly List<ModeControl> allControls = new List<ModeControl>();

        /// <summary>
        /// Started on the first press with PressHoldTimerCallback and, with DoubleTapHold,
        /// restarted on the second press with DoublePressHoldTimerCallback.
        /// </summary>
        private readonly OneShotTimer pressHoldTimer; // hold down timer
        private readonly OneShotTimer doubleTapTimer = new OneShotTimer(DoubleTapDelay); // double tap timer
        private readonly OneShotTimer tripleTapTimer = new OneShotTimer(TripleTapDelay); // triple tap timer

        /// <summary>
        /// Shared event objects for this tile: the start event sent to every control when a
        /// sequence begins carries Release, Activate sends the Press one, and Deactivate sends the
        /// Hold one as the finish.
        /// </summary>
        private readonly TileSwitchValueEventArgs startEventArgs;
        private readonly TileSwitchValueEventArgs pressEventArgs;
        private readonly TileSwitchValueEventArgs finishEventArgs;

        /// <summary>
        /// Guards counters and control references against timer threads; Monitor locks are
        /// reentrant, so the nested locks taken in Activate, Deactivate and ResetSequence do not
        /// block.
        /// </summary>
        private readonly object syncRoot = new object();
        private bool isPressed;
        private readonly Modes modes;
        /// <summary>
        /// Presses and releases in the current sequence; releaseCount is clamped so it never
        /// exceeds pressCount, and ResetSequence zeroes both.
        /// </summary>
        private int pressCount;
        private int releaseCount;
        /// <summary>
        /// Set when a press went straight to the single press control because no secondary control
        /// is assigned, so the matching release only deactivates it.
        /// </summary>
        private bool singlePressFallback;
        private readonly List<IDisplayer> displayers = new List<IDisplayer>();
        /// <summary>
        /// Control that last received Press and has not been reset; null while the gesture is
        /// undecided, which the timer callbacks check to avoid activating twice.
        /// </summary>
        private ModeControl activeControl;
        /// <summary>
        /// Control whose prepare and display values reach the displayers; Deactivate returns it to
        /// singlePressControl.
        /// </summary>
        private ModeControl displayedControl;
        /// <summary>
        /// Optional; receives every raw switch state, whatever the modes.
        /// </summary>
        private IHandlesTileSwitchState extraInputHandler;

        public PressModesAssignerControlCreator(Tile tile, string name, AssignerRegularity regularity, int regular, int index, TileInput pushSwitch, RgbLed rgbLed, Modes ctrlModes = Modes.SinglePress, RgbLedAssignerOutputHandler.Flags flags = RgbLedAssignerOutputHandler.Flags.None, DelayTimes pressHoldTime = DelayTimes.Medium, IDisplayer externalDisplayControl = null)
        {
            // Routes the switch's state changes into HandleEvent.
            pushSwitch.TileInputHandler = this;

            if (rgbLed != null)
            {
                displayers.Add(new RgbLedAssignerOutputHandler(rgbLed, flags));
            }
            if (externalDisplayControl != null)
            {
                displayers.Add(externalDisplayControl);
            }

            startEventArgs = new TileSwitchValueEventArgs(SwitchEventType.Release, tile.TileId);
            pressEventArgs = new TileSwitchValueEventArgs(SwitchEventType.Press, tile.TileId);
            finishEventArgs = new TileSwitchValueEventArgs(SwitchEventType.Hold, tile.TileId);

            // All controls share regularity, regular and index; only the name differs, with
            // suffixes .PH, .DT, .TT and .DTH for the secondary ones.
            singlePressControl = new ModeControl(name, regularity, regular, index, this);
            allControls.Add(singlePressControl);
            tile.AddControl(singlePressControl);
            displayedControl = singlePressControl;
            modes = ctrlModes;

            // Created even without PressHold, because DoubleTapHold uses the same timer.
            pressHoldTimer = new OneShotTimer((int)pressHoldTime);

            if (modes.HasFlag(Modes.PressHold))
            {
                pressHoldControl = new ModeControl(name + ".PH", regularity, regular, index, this);
                allControls.Add(pressHoldControl);
                tile.AddControl(pressHoldControl);
            }

            if (modes.HasFlag(Modes.DoubleTap))
            {
                doubleTapControl = new ModeControl(name + ".DT", regularity, regular, index, this);
                allControls.Add(doubleTapControl);
                tile.AddControl(doubleTapControl);
            }

            if (modes.HasFlag(Modes.TripleTap))
            {
                tripleTapControl = new ModeControl(name + ".TT", regularity, regular, index, this);
                allControls.Add(tripleTapControl);
                tile.AddControl(tripleTapControl);
            }

            if (modes.HasFlag(Modes.DoubleTapHold))
            {
                doubleTapHoldControl = new ModeControl(name + ".DTH", regularity, regular, index, this);
                allControls.Add(doubleTapHoldControl);
                tile.AddControl(doubleTapHoldControl);
            }
        }

        public void SetExtraParallelInputHandler(IHandlesTileSwitchState extraInputHandler)
        {
            // A null handler stops the forwarding, since HandleEvent tests for null.
            this.extraInputHandler = extraInputHandler;
        }

        /// <summary>
        /// True when no secondary control reports valid input or valid output from its last
        /// Prepare, including when none has been prepared yet; HandleEvent then treats the switch
        /// as single press only.
        /// </summary>
        private bool SecondaryControlsUnassigned()
        {
            return allControls.Where(IsSecondaryControl).All(control => !control.IsInputValid && !control.IsOutputValid);
        }
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("PressModesAssignerControlCreator");

        /// <summary>
        /// If the switch is still down when the tile disconnects, a synthetic release with state 0
        /// runs the normal release path so the active control gets its finish event.
        /// </summary>
        public void HandleTileDisconnect()
        {
            if (isPressed)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "HandleTileDisconnect: Passing in release on disconnect.");
                ((IHandlesTileInput) this).HandleEvent(0);
            }
        }

        /// <summary>
        /// A positive state is a press, anything else a release. A press bumps pressCount and
        /// either picks a control at once or starts timers; a release bumps releaseCount and either
        /// finishes the active control or leaves the choice to a pending timer.
        /// </summary>
        void IHandlesTileInput.HandleEvent(int switchState)
        {
            // Called outside the lock and before any gesture logic.
            if (extraInputHandler != null)
            {
                extraInputHandler.HandleSwitchState(switchState);
            }
            lock (syncRoot)
            {
            if (switchState > 0)
            {
                isPressed = true;
                // Only the first press of a sequence sends the start event; in fallback mode
                // ResetSequence zeroes pressCount, so every fallback press sends it again.
                if (pressCount == 0)
                {
                    allControls.ForEach(SendStart);
                }
                if (modes == Modes.SinglePress)
                {
                    Activate(singlePressControl);
                }
                else if (SecondaryControlsUnassigned())
                {
                    // No secondary control is assigned, so timing is skipped: any half-finished
                    // sequence is dropped and the press is a plain press.
                    ResetSequence();
                    Activate(singlePressControl);
                    singlePressFallback = true;
                }
                else
                {
                    // Example with DoubleTap only: the first press starts the 500 ms timer, and a
                    // second press before it fires reaches case 2 and activates the double tap
                    // control immediately.
                    pressCount++;

                    switch (pressCount)
                    {
                        case 1:
                        {
                            if (modes.HasFlag(Modes.PressHold))
                            {
                                pressHoldTimer.Start(PressHoldTimerCallback);
                            }
                            if (modes.HasFlag(Modes.DoubleTap) ||
                                modes.HasFlag(Modes.DoubleTapHold))
                            {
                                doubleTapTimer.Start(DoubleTapTimerCallback);
                            }
                            if (modes.HasFlag(Modes.TripleTap))
                            {
                                tripleTapTimer.Start(TripleTapTimerCallback);
                            }
                            break;
                        }
                        case 2:
                        {
                            // Without TripleTap or DoubleTapHold nothing longer can follow, so the
                            // double tap is final at once; other combinations wait for a timer or
                            // a release.
                            if (modes == Modes.DoubleTap ||
                                modes == (Modes.PressHold | Modes.DoubleTap))
                            {
                                Activate(doubleTapControl);
                                StopTimers();
                            }
                            else if (modes.HasFlag(Modes.DoubleTapHold))
                            {
                                // Start disposes the earlier timer, so this restarts the hold
                                // timing from the second press.
                                pressHoldTimer.Start(DoublePressHoldTimerCallback);
                            }
                            break;
                        }
                        case 3:
                        {
                            // Timers keep running; TripleTapTimerCallback has no case for three
                            // presses, and the other callbacks see activeControl set or pressCount
                            // above one and do nothing.
                            if (modes.HasFlag(Modes.TripleTap))
                            {
                                Activate(tripleTapControl);
                            }
                            break;
                        }
                        default:
                        {
                            // A fourth press drops the sequence; its release then finds pressCount
                            // zero and clamps releaseCount to zero.
                            ResetSequence();
                            break;
                        }
                    }
                }
            }
            else
            {
                isPressed = false;
                if (modes == Modes.SinglePress)
                {
                    Deactivate();
                }
                else
                {
                    if(singlePressFallback)
                    {
                        Deactivate();
                        singlePressFallback = false;
                    }
                    else
                    {
                        // Clamping keeps releaseCount at or below pressCount, so a release whose
                        // press was discarded by a reset lands in the default case with zero.
                        releaseCount = Math.Min(pressCount, releaseCount + 1);

                        switch (releaseCount)
                        {
                            case 1:
                            {
                                // Only with PressHold alone does a release before the hold time
                                // mean a single press here; in other modes a timer makes that
                                // choice.
                                if (modes == Modes.PressHold &&
                                    pressHoldTimer.IsRunning)
                                {
                                    Activate(singlePressControl);
                                    StopTimers();
                                }
                                // With no control activated yet, Deactivate does nothing and the
                                // sequence stays open for the timers; otherwise it finishes the
                                // control and resets.
                                Deactivate();
                                break;
                            }
                            case 2:
                            {
                                lock (syncRoot)
                                {
                                    // Second release under DoubleTapHold before the hold timer
                                    // chose anything means the second press was short: a double
                                    // tap if that mode exists, else two single presses. With
                                    // TripleTap the triple tap timer decides instead.
                                    if (modes.HasFlag(Modes.DoubleTapHold) && 
                                        activeControl == null &&
                                        !modes.HasFlag(Modes.TripleTap))
                                    {
                                        if (modes.HasFlag(Modes.DoubleTap))
                                        {
                                            Activate(doubleTapControl);
                                            StopTimers();
                                        }
                                        else
                                        {
                                            // Press, finish, press on the single control replays
                                            // the two taps as two single presses without resetting
                                            // counts in between; the Deactivate below sends the
                                            // final finish.
                                            Activate(singlePressControl);
                                            Deactivate(false);
                                            Activate(singlePressControl);
                                            StopTimers();
                                        }
                                    }
                                }
                                Deactivate();
                                break;
                            }
                            default:
                            {
                                // A third release, or one clamped to zero, ends the sequence.
                                Deactivate();
                                ResetSequence();
                                break;
                            }
                        }
                    }
                }
            }
            }
        }

        /// <summary>
        /// The press-hold control also counts as displayed while the single press control is shown
        /// but unassigned, so its feedback appears on the switch instead.
        /// </summary>
        private bool IsDisplayedControl(ModeControl control)
        {
            if (control == displayedControl)
            {
                return true;
            }
            if (control == pressHoldControl && displayedControl == singlePressControl &&
                !displayedControl.IsOutputValid && !displayedControl.IsInputValid)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Called from each ModeControl's Prepare and Refresh. When the single press control is
        /// unassigned, refreshing the press-hold control replays its cached values, which
        /// IsDisplayedControl then lets through.
        /// </summary>
        private void HandlePrepare(ModeControl control, PrepareEventArgs e)
        {
            if (IsDisplayedControl(control))
            {
                foreach (var displayer in displayers)
                {
                    displayer.RequestPrepare(e);
                }
            }
            if (pressHoldControl != null && control == singlePressControl &&
                !control.IsOutputValid && !control.IsInputValid)
            {
                pressHoldControl.Refresh();
            }
        }

        /// <summary>
        /// Values of controls not displayed stay cached in their ModeControl and are shown later by
        /// Refresh.
        /// </summary>
        private void HandleDisplay(ModeControl control, ValueEventArgs e)
        {
            if (IsDisplayedControl(control))
            {
                foreach (IDisplayer displayer in displayers)
                {
                    displayer.RequestDisplayValue(e);
                }
            }
        }

        /// <summary>
        /// Fires the hold time after the first press. Example with PressHold and DoubleTap: a tap
        /// released before 500 ms is settled by DoubleTapTimerCallback, but a press still down at
        /// 900 ms finds one press and no release and gets the press-hold control.
        /// </summary>
        private void PressHoldTimerCallback(Object state)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("PressHoldTimerCallback");
                lock (syncRoot)
                {
                    if (activeControl == null)
                    {
                        if (pressCount == 1 && releaseCount == 0 && modes.HasFlag(Modes.PressHold))
                        {
                            Activate(pressHoldControl);
                        }
                        else
                        {
                            Activate(singlePressControl);
                        }
                        if (pressCount == releaseCount)
                        {
                            Deactivate();
                        }
                    }
                }
                // Stop makes IsRunning false, which the release path and TripleTapTimerCallback
                // read.
                pressHoldTimer.Stop();
            }
            catch (Exception e)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "PressHoldTimerCallback: Failed with {0}", e);
                // Errors are traced and rethrown only when the process is set to terminate on
                // unhandled exceptions.
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    throw;
                }
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Fires the hold time after the second press under DoubleTapHold. A second press still
        /// down (releaseCount 1) selects double tap then hold; if already released, it falls back
        /// to double tap or, without that mode, two single presses.
        /// </summary>
        private void DoublePressHoldTimerCallback(Object state)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("DoublePressHoldTimerCallback");
                lock (syncRoot)
                {
                switch (pressCount)
                {
                    case 1:
                    {
                        Activate(singlePressControl);
                        break;
                    }
                    case 2:
                    {
                        if (releaseCount == 1 && modes.HasFlag(Modes.DoubleTapHold))
                        {
                            Activate(doubleTapHoldControl);
                        }
                        else if (modes.HasFlag(Modes.DoubleTap))
                        {
                            Activate(doubleTapControl);
                        }
                        else
                        {
                            Activate(singlePressControl);
                            Deactivate(false);
                            Activate(singlePressControl);
                        }
                        break;
                    }
                }
                // If all presses are released, finish now; otherwise the chosen control stays
                // active until the last release, and the timer is stopped so IsRunning reads
                // false.
                if (pressCount == releaseCount)
                {
                    Deactivate();
                }
                else
                {
                    pressHoldTimer.Stop();
                }
                }
            }
            catch (Exception e)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "DoublePressHoldTimerCallback: Failed with {0}", e);
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    throw;
                }
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Acts only without TripleTap and with one press so far: it picks single press, but with
        /// PressHold only once the button was released, leaving a held press to the press-hold
        /// timer.
        /// </summary>
        private void DoubleTapTimerCallback(Object state)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("DoubleTapTimerCallback");
                lock (syncRoot)
                {
                if (!modes.HasFlag(Modes.TripleTap) && pressCount == 1)
                {
                    if (!modes.HasFlag(Modes.PressHold) || releaseCount == 1)
                    {
                        Activate(singlePressControl);
                        if (releaseCount == 1)
                        {
                            Deactivate();
                        }
                    }
                }
                doubleTapTimer.Stop();
                }
            }
            catch (Exception e)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "DoubleTapTimerCallback: Failed with {0}", e);
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    throw;
                }
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Fires 550 ms after the first press when TripleTap is set; three presses were already
        /// handled in HandleEvent.
        /// </summary>
        private void TripleTapTimerCallback(Object state)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("TripleTapTimerCallback");
                lock (syncRoot)
                {
                switch (pressCount)
                {
                    case 1:
                    {
                        // Single press unless PressHold may still claim it, that is, its timer
                        // still running and the button still down.
                        if (!modes.HasFlag(Modes.PressHold) || !pressHoldTimer.IsRunning || releaseCount == 1)
                        {
                            Activate(singlePressControl);
                        }
                        break;
                    }
                    case 2:
                    {
                        // Unless DoubleTapHold may still apply to a held second press, pick double
                        // tap, or with PressHold but no DoubleTap stop the press-hold timer so it
                        // does not fire later.
                        if (!modes.HasFlag(Modes.DoubleTapHold) || releaseCount == pressCount)
                        {
                            if (modes.HasFlag(Modes.DoubleTap))
                            {
                                Activate(doubleTapControl);
                            }
                            else if (modes.HasFlag(Modes.PressHold))
                            {
                                pressHoldTimer.Stop();
                            }
                        }
                        // Without DoubleTap, two taps become two single presses once DoubleTapHold
                        // is ruled out.
                        if (!modes.HasFlag(Modes.DoubleTap))
                        {
                            if (!modes.HasFlag(Modes.DoubleTapHold) || releaseCount >= pressCount)
                            {
                                Activate(singlePressControl);
                                Deactivate(false);
                                Activate(singlePressControl);
                            }
                        }
                        break;
                    }
                }
                if (pressCount == releaseCount)
                {
                    Deactivate();
                }
                tripleTapTimer.Stop();
                }
            }
            catch (Exception e)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "TripleTapTimerCallback: Failed with {0}", e);
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    throw;
                }
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// The start event carries Release, which ModeControl.Send records as active for
        /// ProcessDisconnection.
        /// </summary>
        private void SendStart(ModeControl control)
        {
            lock (syncRoot)
            {
                control.Send(startEventArgs);
            }
        }

        /// <summary>
        /// Replays the control's cached prepare and display values to the displayers before sending
        /// Press; callers decide when Deactivate follows.
        /// </summary>
        private void Activate(ModeControl control)
        {
            lock (syncRoot)
            {
                activeControl = control;
                displayedControl = activeControl;
                activeControl.Refresh();
                activeControl.Send(pressEventArgs);
            }
        }

        /// <summary>
        /// With reset false the counts and activeControl are kept, which the two-single-press
        /// replay needs. With no active control it does nothing, not even reset.
        /// </summary>
        private void Deactivate(bool reset = true)
        {
            lock (syncRoot)
            {
                if (activeControl != null)
                {
                    activeControl.Send(finishEventArgs);
                    if (activeControl != singlePressControl)
                    {
                        displayedControl = singlePressControl;
                        singlePressControl.Refresh();
                    }
                    if (reset)
                    {
                        ResetSequence();
                    }
                }
            }
        }

        /// <summary>
        /// The next press starts a new sequence; timers are stopped after the lock is released.
        /// </summary>
        private void ResetSequence()
        {
            lock (syncRoot)
            {
                pressCount = 0;
                releaseCount = 0;
                activeControl = null;
            }
            StopTimers();
        }

        private void StopTimers()
        {
            pressHoldTimer.Stop();
            doubleTapTimer.Stop();
            tripleTapTimer.Stop();
        }

        protected virtual void Dispose(bool canDisposeManagedResources)
        {
            if (canDisposeManagedResources)
            {
                // Only the three timers hold resources.
                pressHoldTimer.Dispose();
                doubleTapTimer.Dispose();
                tripleTapTimer.Dispose();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private bool IsSecondaryControl(ModeControl control)
        {
            return control != singlePressControl;
        }

        /// <summary>
        /// Wraps a System.Threading.Timer that fires once after dueTime milliseconds. IsRunning
        /// stays true after the fire until Stop is called, so it means not yet stopped, and
        /// callbacks call Stop themselves.
        /// </summary>
        private class OneShotTimer : IDisposable
        {
            private readonly int dueTime;
            private Timer timer;
            private bool isRunning;

            public OneShotTimer(int dueTime)
            {
                this.dueTime = dueTime;
                IsRunning = false;
            }

            /// <summary>
            /// Disposing the earlier timer first means a restart replaces a pending fire instead of
            /// adding one; Timeout.Infinite as period gives a single fire.
            /// </summary>
            public void Start(TimerCallback callback)
            {
                timer?.Dispose();
                timer = new Timer(callback, null, this.dueTime, Timeout.Infinite);
                IsRunning = true;
            }

            /// <summary>
            /// Disposing cancels a pending fire, but a callback already running is not waited for
            /// and still takes the owner's lock.
            /// </summary>
            public void Stop()
            {
                timer?.Dispose();
                IsRunning = false;
            }

            public bool IsRunning
            {
                get { return isRunning; }
                private set { isRunning = value; }
            }

            protected virtual void Dispose(bool disposing)
            {
                if (disposing)
                {
                    timer?.Dispose();
                }
            }

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// One assigner control per enabled mode; it caches its last prepare and value so Refresh
        /// can replay them when it becomes displayed, and reports to the owner, which filters them
        /// through IsDisplayedControl.
        /// </summary>
        private class ModeControl : AssignerControl
        {
            private readonly PressModesAssignerControlCreator owner;
            private PrepareEventArgs lastPrepare;
            private ValueEventArgs lastValue;
            private bool isActive;

            public ModeControl(string name, AssignerRegularity regularity, int regular, int index, PressModesAssignerControlCreator owner)
                : base(name, regularity, regular, index)
            {
                this.owner = owner;
            }

            public bool IsInputValid
            {
                // False until a Prepare has arrived.
                get { return lastPrepare != null && lastPrepare.InputValid == InputValidity.Valid; }
            }

            public bool IsOutputValid
            {
                get { return lastPrepare != null && lastPrepare.OutputValid == OutputValidity.Valid; }
            }

            public override void Prepare(PrepareEventArgs e)
            {
                lastPrepare = e;
                owner.HandlePrepare(this, e);
            }

            public override void Display(ValueEventArgs e)
            {
                lastValue = e;
                owner.HandleDisplay(this, e);
            }

            public void Refresh()
            {
                // Before any Prepare or Display the cached values are null and are passed on as
                // null.
                owner.HandlePrepare(this, lastPrepare);
                owner.HandleDisplay(this, lastValue);
            }

            public override void Send(ValueEventArgs e)
            {
                SwitchValueEventArgs switchArgs;
                if ((switchArgs = e as SwitchValueEventArgs) != null)
                {
                    // Press or Release means a finish is still owed; the Hold finish clears the
                    // flag.
                    isActive = switchArgs.SwitchValue == SwitchEventType.Press || switchArgs.SwitchValue == SwitchEventType.Release;
                }
                base.Send(e);
            }

            protected override void ProcessDisconnection()
            {
                // Sends the owner's Hold finish through Send, which also clears isActive.
                if (isActive)
                {
                    Send(owner.finishEventArgs);
                }
            }
        }
    }
}
