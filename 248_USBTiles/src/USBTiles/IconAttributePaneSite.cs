/*
 * Turns the touch-down and release states of one tile switch into presses and releases on several
 * assignable controls, choosing the control from the tap pattern. The main control always exists,
 * and flag bits in ToolboxTokenPaneSite add controls suffixed .PH, .DT, .TT and .DTH, each opened
 * in the registry. EnableComponent counts presses and releases and starts one-shot timers.
 * Whichever of the touch handler, release handler or timer callbacks first recognises the pattern
 * calls Activate, and Release sends the release and resets the counters. Prepare and value updates
 * of the displayed control are forwarded to the listeners.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using System;
using System.Linq;
using System.Threading;
using System.Collections.Generic;

namespace USBTiles
{
    public class IconAttributePaneSite : StreamFactoryPaneSite
    {
        #region Constructor
        /// <summary>
        /// Timeouts are in milliseconds, as System.Threading.Timer takes them. Because the
        /// triple-tap window is 50 ms longer, OnDoubleTapTimer fires before OnTripleTapTimer when
        /// both start on the same first press.
        /// </summary>
        private const int doubleTapTimeout = 500;
        private const int tripleTapTimeout = 550;

        /// <summary>
        /// Each bit adds one control and its gesture handling: sessionPosition adds .PH and the
        /// hold timer, idInstance adds .DT, userDataAvailable adds .TT and containerInstance adds
        /// .DTH. childHandler, being zero, means only the main control with no gesture detection.
        /// </summary>
        [Flags]
        public enum ToolboxTokenPaneSite
        {
            childHandler = 0,
            sessionPosition = 1,
            idInstance = 2,
            userDataAvailable = 4,
            containerInstance = 8,
            
        }//END ENUM TYPE

        private const PageInfoPaneSite defaultHoldTime = PageInfoPaneSite.sessionPosition;

        /// <summary>
        /// Values are hold times in milliseconds, handed to the hold timer by the constructor; the
        /// constructor's default picks 900.
        /// </summary>
        public enum PageInfoPaneSite
        {
            childHandler = 600,
            sessionPosition = 900,
            idInstance = 1200,
        }

        /// <summary>
        /// Takes index before regularity and forwards every argument unchanged to the other
        /// constructor.
        /// </summary>
        public IconAttributePaneSite(ResourceTreePaneSite registry, string name, int index, AssignerRegularity regularity, int subIndex, 
            SolutionPaneSite tileSwitch, ComponentQueuePaneSite indicator, ToolboxTokenPaneSite tapModes = ToolboxTokenPaneSite.childHandler, DatabaseListPaneSite.ServerStreamPaneSite indicatorMode = DatabaseListPaneSite.ServerStreamPaneSite.childHandler, 
            PageInfoPaneSite holdTime = IconAttributePaneSite.PageInfoPaneSite.sessionPosition, ConditionInvokerPaneSite condition = null)
            : this(registry, name, regularity, index, subIndex, tileSwitch, indicator, tapModes, indicatorMode, holdTime, condition)
        {
        } //END CONSTRUCTOR

        public IconAttributePaneSite(ResourceTreePaneSite registry, string name, AssignerRegularity regularity, int index, int subIndex, 
            SolutionPaneSite tileSwitch, ComponentQueuePaneSite indicator, ToolboxTokenPaneSite tapModes = ToolboxTokenPaneSite.childHandler, DatabaseListPaneSite.ServerStreamPaneSite indicatorMode = DatabaseListPaneSite.ServerStreamPaneSite.childHandler, 
            PageInfoPaneSite holdTime = IconAttributePaneSite.PageInfoPaneSite.sessionPosition, ConditionInvokerPaneSite condition = null)
        {
            tileSwitch.RebuildNode = this;
            
            if (indicator != null)
            {
                // The indicator is wrapped with indicatorMode and kept in listeners, whose element
                // type makes the wrapper a ConditionInvokerPaneSite.
                listeners.Add(new DatabaseListPaneSite(indicator, indicatorMode));
            }//END IF

            if (condition != null)
            {
                listeners.Add(condition);
            }//END IF

            //Create switch event packets
            resetEvent = new TileSwitchValueEventArgs(SwitchEventType.Initialize, registry.DeleteAction);
            // The three event packets are built once and reused for every send to every control.
            pressEvent = new TileSwitchValueEventArgs(SwitchEventType.Pressed, registry.DeleteAction);
            releaseEvent = new TileSwitchValueEventArgs(SwitchEventType.Released, registry.DeleteAction);

            mainControl = new TapControl(name, regularity, index, subIndex, this);
            controls.Add(mainControl);
            registry.OpenRegistry(mainControl);
            // Main stays displayed until a gesture activates another control.
            displayedControl = mainControl;

            modes = tapModes;

            holdTimer = new TapTimer((int)holdTime);

            if (modes.HasFlag(ToolboxTokenPaneSite.sessionPosition))
            {
                // Each alternate takes the base name plus a suffix, with the same regularity and
                // indices as the main control.
                pressHoldControl = new TapControl(name + ".PH", regularity, index, subIndex, this);
                controls.Add(pressHoldControl);
                registry.OpenRegistry(pressHoldControl);
            }//END IF

            if (modes.HasFlag(ToolboxTokenPaneSite.idInstance))
            {
                doubleTapControl = new TapControl(name + ".DT", regularity, index, subIndex, this);
                controls.Add(doubleTapControl);
                registry.OpenRegistry(doubleTapControl);
            }//END IF

            if (modes.HasFlag(ToolboxTokenPaneSite.userDataAvailable))
            {
                tripleTapControl = new TapControl(name + ".TT", regularity, index, subIndex, this);
                controls.Add(tripleTapControl);
                registry.OpenRegistry(tripleTapControl);
            }//END IF

            if (modes.HasFlag(ToolboxTokenPaneSite.containerInstance))
            {
                doubleTapHoldControl = new TapControl(name + ".DTH", regularity, index, subIndex, this);
                controls.Add(doubleTapHoldControl);
                registry.OpenRegistry(doubleTapHoldControl);
            }//END IF
        }//END CONSTRUCTOR
        #endregion
        private readonly List<TapControl> controls = new List<TapControl>();
        private readonly TapControl mainControl;
        private readonly TapControl pressHoldControl;
        private readonly TapControl doubleTapControl;
        private readonly TapControl tripleTapControl;
        private readonly TapControl doubleTapHoldControl;
        private readonly TapTimer doubleTapTimer = new TapTimer(doubleTapTimeout);
        private readonly TapTimer tripleTapTimer = new TapTimer(tripleTapTimeout);
        private readonly TapTimer holdTimer;
        private readonly TileSwitchValueEventArgs resetEvent;
        private readonly TileSwitchValueEventArgs pressEvent;
        private readonly TileSwitchValueEventArgs releaseEvent;
        private readonly ToolboxTokenPaneSite modes;

        private int pressCount;
        private int releaseCount;
        private bool directMode;
        private TapControl activeControl;
        /// <summary>
        /// Guards activeControl and displayedControl, which both the touch handler and timer
        /// callbacks on thread-pool threads change.
        /// </summary>
        private readonly object syncRoot = new object();
        private TapControl displayedControl;
        private readonly List<ConditionInvokerPaneSite> listeners = new List<ConditionInvokerPaneSite>();

        #region Methods
        /// <summary>
        /// True when every non-main control has neither input nor output assigned according to its
        /// last Prepare. With no alternates at all, All over the empty set is also true.
        /// </summary>
        private bool NoAlternateAssigned()
        {
            var alternates = controls.Where(IsNotMainControl);
            return (alternates.All(IsUnassigned));
        }//END EXECUTE

        void StreamFactoryPaneSite.EnableComponent(int state)
        {

            if (state > 0) // TOUCH DOWN
            {
                if (pressCount == 0)
                {
                    // The first touch of a gesture sends the Initialize event to every control. In
                    // childHandler mode pressCount stays 0, so this happens on every touch.
                    controls.ForEach(SendReset);
                }//END IF
                if (modes == ToolboxTokenPaneSite.childHandler)
                {
                    Activate(mainControl);
                }
                else if (NoAlternateAssigned())
                {
                    // With nothing assigned to any alternate, gesture detection is skipped: main
                    // is pressed at once, and directMode makes the next release end it directly.
                    ResetState();
                    Activate(mainControl);
                    directMode = true;
                }
                else
                {
                    pressCount++;
                    switch (pressCount)
                    {
                        case 1://START COUNTERS ON FIRST TOUCH
                            // Each window starts only if some mode needs it; the double-tap timer
                            // also serves containerInstance.
                            if (modes.HasFlag(ToolboxTokenPaneSite.sessionPosition))
                            {
                                holdTimer.Start(OnHoldTimer);
                            }
                            if (modes.HasFlag(ToolboxTokenPaneSite.idInstance) || modes.HasFlag(ToolboxTokenPaneSite.containerInstance))
                            {
                                doubleTapTimer.Start(OnDoubleTapTimer);
                            }
                            if (modes.HasFlag(ToolboxTokenPaneSite.userDataAvailable))
                            {
                                tripleTapTimer.Start(OnTripleTapTimer);
                            }
                            break;
                        case 2:
                            // When .DT is the only multi-tap control, with or without .PH, it is
                            // pressed on the second touch without waiting for any timer.
                            if (modes == ToolboxTokenPaneSite.idInstance || modes == (ToolboxTokenPaneSite.sessionPosition | ToolboxTokenPaneSite.idInstance))
                            {
                                Activate(doubleTapControl);
                                StopTimers();
                            }
                            else if (modes.HasFlag(ToolboxTokenPaneSite.containerInstance))
                            {
                                // Restarting the hold timer replaces the first press's OnHoldTimer
                                // callback with OnDoubleTapHoldTimer and counts the hold time
                                // again from this second touch.
                                holdTimer.Start(OnDoubleTapHoldTimer);
                            }
                            break;
                        case 3:
                            if (modes.HasFlag(ToolboxTokenPaneSite.userDataAvailable))
                            {
                                Activate(tripleTapControl);
                            }
                            break;
                        default:
                            // A fourth or later touch abandons the gesture.
                            ResetState();
                            break;
                    }//END BITCHSWITCH
                }//END IF-ELSE
            }
            else //DECREMENT
            {
                if (modes == ToolboxTokenPaneSite.childHandler)
                {
                    Release();
                }
                else if (directMode)
                {
                    Release();
                    directMode = false;
                }
                else
                {
                    releaseCount++;
                    switch (releaseCount)
                    {
                        case 1:
                            // When sessionPosition is the only flag, releasing before the hold
                            // time elapses makes a plain tap: main is pressed here and released
                            // just below.
                            if (modes == ToolboxTokenPaneSite.sessionPosition)
                            {
                                if (holdTimer.IsRunning)
                                {
                                    Activate(mainControl);
                                    StopTimers();
                                }
                            }
                            // Release does nothing while no control is active, so an early release
                            // only counts and leaves the choice to a timer.
                            Release();
                            break;
                        case 2:
                            lock (syncRoot)
                            {
                                // Second release with .DTH enabled, no triple tap and nothing
                                // active yet means two full taps. .DT is pressed if present;
                                // otherwise two taps of main are emitted.
                                if (modes.HasFlag(ToolboxTokenPaneSite.containerInstance) && activeControl == null && !modes.HasFlag(ToolboxTokenPaneSite.userDataAvailable))
                                {
                                    if (modes.HasFlag(ToolboxTokenPaneSite.idInstance))
                                    {
                                        Activate(doubleTapControl);
                                        StopTimers();
                                    }
                                    else
                                    {
                                        // Press, release without reset, press: main sees one full
                                        // tap here, and the Release after the lock ends the
                                        // second.
                                        Activate(mainControl);
                                        Release(false);
                                        Activate(mainControl);
                                        StopTimers();
                                    }//END IF
                                }//END IF
                            }//END LOCK
                            Release();
                            break;
                        default:
                            Release();
                            ResetState();
                            break;
                    }//END BITCHSWITCH
                }//END IF
            }//END IF
        }//END EXECUTE

        private bool IsDisplayed(TapControl control)
        {
            if (control == displayedControl)
            {
                return true;
            }//END IF.

            // .PH also counts as displayed while main is displayed without an output, so listeners
            // receive .PH data alongside main's.
            if ((control == pressHoldControl) && (displayedControl == mainControl) && (!displayedControl.OutputAssigned))
            {
                return true;
            }//END IF.

            return false;
        }//END FUNCTION

        private void OnPrepare(TapControl control, PRIRORA.NetworkTypes.PrepareEventArgs e)
        {
            if (IsDisplayed(control))
            {
                foreach (var c in listeners)
                {
                    c.ClearDrive(e);
                }//END LOOP
            }//END IF

            // When main is prepared without an output, .PH is replayed so the listeners receive
            // its state right after main's.
            if (pressHoldControl != null)
            {
                if ((control == mainControl) && (!control.OutputAssigned))
                {
                    pressHoldControl.Refresh();
                }//END IF
            }//END IF
        }//END EXECUTE

        private void OnDisplay(TapControl control, PRIRORA.NetworkTypes.ValueEventArgs e)
        {
            if (IsDisplayed(control))
            {
                foreach (var c in listeners)
                {
                    c.UnregisterDrive(e);
                }//END LOOP
            }//END IF
        }//END FUNCTION

        //*** SUBS TRIGGERED BY TIMERS ***
        private void OnHoldTimer(object state)
        {
            lock (syncRoot)
            {
                // The hold time elapsed with nothing active. Exactly one press still held means a
                // hold, so .PH is pressed; otherwise main is pressed. Equal press and release
                // counts mean the finger is already up, so the press is released at once.
                if (activeControl == null)
                {
                    if ((pressCount == 1) && (releaseCount == 0) && (modes.HasFlag(ToolboxTokenPaneSite.sessionPosition)))
                    {
                        Activate(pressHoldControl);
                    }
                    else
                    {
                        Activate(mainControl);
                    }//END IF

                    if (pressCount == releaseCount)
                    {
                        Release();
                    }//END IF
                }//END IF
            }//END LOCK
            holdTimer.Stop();
        }//END SUB

        private void OnDoubleTapHoldTimer(object state)
        {
            switch (pressCount)
            {
                case 1:
                    Activate(mainControl);
                    break;
                case 2:
                    // releaseCount 1 at the second press means the second touch is still down, so
                    // .DTH is pressed. Otherwise .DT is pressed if present, or two taps of main
                    // are emitted.
                    if ((releaseCount == 1) && modes.HasFlag(ToolboxTokenPaneSite.containerInstance))
                    {
                        Activate(doubleTapHoldControl);
                    }
                    else if (modes.HasFlag(ToolboxTokenPaneSite.idInstance))
                    {
                        Activate(doubleTapControl);
                    }
                    else
                    {
                        Activate(mainControl);
                        Release(false);
                        Activate(mainControl);
                    }//END IF-ELSE
                    break;
            }//END BITCHSWITCH

            // Release resets the state, which stops all three timers, so this path returns before
            // the explicit stop.
            if (pressCount == releaseCount)
            {
                Release();
                return;
            }//END IF

            holdTimer.Stop();
        }//END SUB

        private void OnDoubleTapTimer(object state)
        {
            // Acts only when no triple tap is possible and no second press came in time. In
            // idInstance mode, a tap released within 500 ms gives a main press and release at 500
            // ms. A finger still down with no hold mode gives a main press that lasts until the
            // physical release.
            if (!modes.HasFlag(ToolboxTokenPaneSite.userDataAvailable) && pressCount == 1)
            {
                if (!modes.HasFlag(ToolboxTokenPaneSite.sessionPosition) || releaseCount == 1)
                {
                    Activate(mainControl);
                    if (releaseCount == 1)
                    {
                        Release();
                    }
                }
            }

            doubleTapTimer.Stop();
        }//END SUB
        
        private void OnTripleTapTimer(object state)
        {
            switch (pressCount)
            {
                case 1:
                    // With one press, main is pressed unless a hold is pending on a finger still
                    // down, in which case OnHoldTimer decides.
                    if (!modes.HasFlag(ToolboxTokenPaneSite.sessionPosition) || !holdTimer.IsRunning || releaseCount == 1)
                    {
                        Activate(mainControl);
                    }//END IF
                    break;

                case 2:
                    // With two presses, .DT wins when present. Without .DT, and unless a .DTH hold
                    // is still possible, the hold timer is stopped and two taps of main are
                    // emitted below.
                    if (!modes.HasFlag(ToolboxTokenPaneSite.containerInstance) || releaseCount == pressCount)
                    {
                        if (modes.HasFlag(ToolboxTokenPaneSite.idInstance))
                        {
                            Activate(doubleTapControl);
                        }
                        else if (modes.HasFlag(ToolboxTokenPaneSite.sessionPosition))
                        {
                            holdTimer.Stop();
                        }
                        
                    }//END IF

                    if (!modes.HasFlag(ToolboxTokenPaneSite.idInstance) && (!modes.HasFlag(ToolboxTokenPaneSite.containerInstance) || releaseCount >= pressCount))
                    {
                        Activate(mainControl);
                        Release(false);
                        Activate(mainControl);
                    }//END IF
                    break;
            }//END SWITCH

            if (pressCount == releaseCount)
            {
                Release();
            }//END IF

            tripleTapTimer.Stop();
        }//END SUB

        //*** PANEL METHODS ***
        private void SendReset(TapControl control)
        {
            lock (syncRoot)
            {
                control.Send(resetEvent);
            }//END LOCK
        }//END FUNCTION

        private void Activate(TapControl control)
        {
            lock (syncRoot)
            {
                // The control is made displayed and replayed to the listeners before its press
                // event is sent.
                activeControl = control;
                displayedControl = activeControl;
                activeControl.Refresh();
                activeControl.Send(pressEvent);
            }//END LOCK
        }//END METHOD

        private void Release(bool resetState = true)
        {
            lock (syncRoot)
            {
                if (activeControl != null)
                {
                    activeControl.Send(releaseEvent);

                    // After an alternate is released, main becomes displayed again and is replayed
                    // to the listeners.
                    if (activeControl != mainControl)
                    {
                        displayedControl = mainControl;
                        mainControl.Refresh();
                    }//END IF

                    // Passing false keeps counters, active control and timers, which is needed
                    // when a tap of main is emitted in the middle of a gesture.
                    if (resetState)
                    {
                        ResetState();
                    }//END IF
                }//END IF
            }//END LOCK
        }//END METHOD

        private void ResetState()
        {
            pressCount = 0;
            releaseCount = 0;
            lock (syncRoot)
            {
                activeControl = null;
            }//END LOCK
            StopTimers();        
        }//END FUNCTION

        private void StopTimers()
        {
            holdTimer.Stop();
            doubleTapTimer.Stop();
            tripleTapTimer.Stop();
        }//END SUB

        //link queries
        private bool IsNotMainControl(TapControl control)
        {
            return (control != mainControl);
        }//END FUNCTION

        private static bool IsUnassigned(TapControl control)
        {
            return (!control.InputAssigned && !control.OutputAssigned);
        }//END FUNCTION
        #endregion

        //NESTED TYPES
        class TapTimer
        {
            //PROPERTIES
            private readonly int dueTime;
            /// <summary>
            /// One-shot: Start creates a timer that fires once after dueTime with no period. A
            /// repeated Start disposes the previous timer, so restarting replaces both the callback
            /// and the delay.
            /// </summary>
            private Timer timer;
            /// <summary>
            /// Turns false only through Stop, not when the timer fires.
            /// </summary>
            private bool isRunning;
            
            public bool IsRunning
            {
                get { return isRunning; }
                private set { isRunning = value; }
            }

            //METHODS
            public TapTimer(int dueTime)
            {
                this.dueTime = dueTime;
                IsRunning = false;
            }
            //END CONSTRUCTOR

            public void Start(TimerCallback callback)
            {
                if (timer != null)
                {
                    timer.Dispose();
                }

                timer = new Timer(callback, null, this.dueTime, Timeout.Infinite);
                IsRunning = true;
            }
            //END SUB

            public void Stop()
            {
                if (timer != null)
                {
                    timer.Dispose();
                }

                IsRunning = false;
            }
            //END SUB

        }//END NESTED TYPE

        class TapControl : AssignerControl
        {
            //PROPERTIES
            private readonly IconAttributePaneSite owner;

            /// <summary>
            /// The last Prepare and value are kept so Refresh can replay them to the owner. Before
            /// the first Prepare, InputAssigned and OutputAssigned are both false.
            /// </summary>
            private PrepareEventArgs lastPrepare;

            public bool InputAssigned
            {
                get { return ((lastPrepare != null) && (lastPrepare.InputValid == PRIRORA.NetworkTypes.InputValidity.AlwaysValid)); }
            }//EMD GET

            public bool OutputAssigned
            {
                get { return ((lastPrepare != null) && (lastPrepare.OutputValid == PRIRORA.NetworkTypes.OutputValidity.AlwaysValid)); }
            }//END GET
            
            private ValueEventArgs lastValue;

            //METHODS
            public TapControl(string name, AssignerRegularity regularity, int index, int subIndex, IconAttributePaneSite owner)
                :base(name, regularity, index, subIndex)
            {
                this.owner = owner;
            }
            //END CONSTRUCTOR

            public override void Prepare(PrepareEventArgs e)
            {
                lastPrepare = e;
                owner.OnPrepare(this, e);
            }
            //END EXECUTE

            public override void Display(ValueEventArgs e)
            {
                lastValue = e;
                owner.OnDisplay(this, e);
            }
            //END EXECUTE

            public void Refresh()
            {
                owner.OnPrepare(this, lastPrepare);
                owner.OnDisplay(this, lastValue);
            }
            //END SUB

            protected override void ProcessDisconnection()
            {
                
            }
            //END SUB

        }//END NESTED TYPE
    }//END CLASS
}
