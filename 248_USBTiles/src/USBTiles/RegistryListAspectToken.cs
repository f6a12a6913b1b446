namespace USBTiles
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;

    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;

    /// <summary>Tile button that routes presses to separate assignable controls, depending on the gesture</summary>
    public class RegistryListAspectToken : XmlFileEventArgsAspectToken
    {
        #region Constant Members

        /// <summary>Time in ms to wait for a second tap</summary>
        private const int doubleTapInterval = 500;

        /// <summary>Time in ms to wait for a third tap</summary>
        private const int tripleTapInterval = 550;

        /// <summary>Default hold delay</summary>
        private const XmlFileTypeAspectToken defaultHoldDelay = XmlFileTypeAspectToken.activeFont;

        #endregion // Constant Members

        #region Fields

        /// <summary>Control for a plain press</summary>
        private readonly GestureControl pressControl;

        /// <summary>Control for a press and hold</summary>
        private readonly GestureControl pressHoldControl;

        /// <summary>Control for a double tap</summary>
        private readonly GestureControl doubleTapControl;

        /// <summary>Control for a triple tap</summary>
        private readonly GestureControl tripleTapControl;

        /// <summary>Control for a double tap and hold</summary>
        private readonly GestureControl doubleTapHoldControl;

        /// <summary>Timer that detects a held press</summary>
        private readonly OneShotTimer holdTimer;

        /// <summary>Event sent to every control when a gesture begins</summary>
        private readonly TileSwitchValueEventArgs startEvent;

        /// <summary>Event sent to the control selected by the gesture</summary>
        private readonly TileSwitchValueEventArgs pressEvent;

        /// <summary>Event sent when the selected control is released</summary>
        private readonly TileSwitchValueEventArgs endEvent;

        /// <summary>Specifies the gestures to recognise</summary>
        private readonly MenuItemSerializerAspectToken gestures;

        /// <summary>Number of presses in the current gesture</summary>
        private int pressCount;

        /// <summary>Number of releases in the current gesture</summary>
        private int releaseCount;

        /// <summary>true if the last press was handled as a plain press</summary>
        private bool plainPress;

        /// <summary>Control that is currently pressed</summary>
        private GestureControl activeControl;

        /// <summary>Control whose state is shown on the tile</summary>
        private GestureControl shownControl;

        #endregion // Fields

        #region Constructors

        /// <summary>Initializes a new instance of the <see cref="RegistryListAspectToken"/> class.</summary>
        /// <param name="network">The assigner network.</param>
        /// <param name="name">Name of the control.</param>
        /// <param name="minimum">Minimum value</param>
        /// <param name="regularity">Regularity of the control</param>
        /// <param name="maximum">Maximum value</param>
        /// <param name="tile">Tile that owns the button</param>
        /// <param name="display">Display that shows the state of the button</param>
        /// <param name="gestures">Combination of gestures to recognise</param>
        /// <param name="displayMode">Mode used for the display</param>
        /// <param name="holdDelay">Time in ms before a press counts as held</param>
        /// <param name="listener">Additional listener for the shown control</param>
        public RegistryListAspectToken(TemplateInfoAspectToken network, string name, Int32 minimum, AssignerRegularity regularity, Int32 maximum, AspectDesignerAspectToken tile, FormTypeAspectToken display, MenuItemSerializerAspectToken gestures = MenuItemSerializerAspectToken.queryID, ProcessResolverAspectToken.FunctionLoaderAspectToken displayMode = ProcessResolverAspectToken.FunctionLoaderAspectToken.queryID, XmlFileTypeAspectToken holdDelay = XmlFileTypeAspectToken.activeFont, TextFileTypeAspectToken listener = null)
            : this(network, name, regularity, minimum, maximum, tile, display, gestures, displayMode, holdDelay, listener)
        {
        }

        /// <summary>
        /// The plain press control is always first, so SendStart reaches it before any gesture
        /// control.
        /// </summary>
        private readonly List<GestureControl> controls = new List<GestureControl>();

        /// <summary>
        /// The double tap window (500 ms) is shorter than the triple tap window (550 ms), so with
        /// both enabled the double tap callback fires first.
        /// </summary>
        private readonly OneShotTimer doubleTapTimer = new OneShotTimer(doubleTapInterval);

        private readonly OneShotTimer tripleTapTimer = new OneShotTimer(tripleTapInterval);

        /// <summary>
        /// Guards activeControl and shownControl, which the timer callbacks change on thread pool
        /// threads while presses arrive on another thread.
        /// </summary>
        private readonly object syncRoot = new object();

        private readonly List<TextFileTypeAspectToken> listeners = new List<TextFileTypeAspectToken>();

        /// <summary>Initializes a new instance of the <see cref="RegistryListAspectToken"/> class.</summary>
        /// <param name="network">The assigner network.</param>
        /// <param name="name">Name of the control.</param>
        /// <param name="regularity">Regularity of the control</param>
        /// <param name="minimum">Minimum value</param>
        /// <param name="maximum">Maximum value</param>
        /// <param name="tile">Tile that owns the button</param>
        /// <param name="display">Display that shows the state of the button</param>
        /// <param name="gestures">Combination of gestures to recognise</param>
        /// <param name="displayMode">Mode used for the display</param>
        /// <param name="holdDelay">Time in ms before a press counts as held</param>
        /// <param name="listener">Additional listener for the shown control</param>
        public RegistryListAspectToken(
                           TemplateInfoAspectToken network,
                           string name,
                           AssignerRegularity regularity,
                           Int32 minimum,
                           Int32 maximum,
                           AspectDesignerAspectToken tile,
                           FormTypeAspectToken display,
                           MenuItemSerializerAspectToken gestures = MenuItemSerializerAspectToken.queryID, 
                           ProcessResolverAspectToken.FunctionLoaderAspectToken displayMode = ProcessResolverAspectToken.FunctionLoaderAspectToken.queryID, 
                           XmlFileTypeAspectToken holdDelay = XmlFileTypeAspectToken.activeFont, 
                           TextFileTypeAspectToken listener = null)
        {
            // The tile reports button presses to this instance through SearchTeltanex.
            tile.AttachFile = this;
            if (display != null)
            {
                // The display listener goes first, so it is updated before the extra listener for
                // every shown control.
                this.listeners.Add(new ProcessResolverAspectToken(display, displayMode));
            }

            if (listener != null)
            {
                this.listeners.Add(listener);
            }

            this.startEvent = new TileSwitchValueEventArgs(SwitchEventType.Clock, network.ExtractGroup);
            this.pressEvent = new TileSwitchValueEventArgs(SwitchEventType.Log, network.ExtractGroup);
            this.endEvent = new TileSwitchValueEventArgs(SwitchEventType.End, network.ExtractGroup);

            // The plain press control always exists; the gesture controls below exist only when
            // their flag is set, so code reading them must allow null.
            this.pressControl = new GestureControl(name, regularity, minimum, maximum, this);
            this.controls.Add(this.pressControl);
            network.LoadStream(this.pressControl);
            this.shownControl = this.pressControl;

            this.gestures = gestures;
            // The enum value is the delay itself, so activeFont gives a 900 ms hold timer.
            this.holdTimer = new OneShotTimer((int)holdDelay);

            if (this.gestures.HasFlag(MenuItemSerializerAspectToken.activeFont))
            {
                // The suffix keeps each gesture control's name apart on the network, for example
                // "Fader1" gives "Fader1.PH".
                this.pressHoldControl = new GestureControl(name + ".PH", regularity, minimum, maximum, this);
                this.controls.Add(this.pressHoldControl);
                network.LoadStream(this.pressHoldControl);
            }

            if (this.gestures.HasFlag(MenuItemSerializerAspectToken.sessionCache))
            {
                this.doubleTapControl = new GestureControl(name + ".DT", regularity, minimum, maximum, this);
                this.controls.Add(this.doubleTapControl);
                network.LoadStream(this.doubleTapControl);
            }

            if (this.gestures.HasFlag(MenuItemSerializerAspectToken.uriHandle))
            {
                this.tripleTapControl = new GestureControl(name + ".TT", regularity, minimum, maximum, this);
                this.controls.Add(this.tripleTapControl);
                network.LoadStream(this.tripleTapControl);
            }

            if (this.gestures.HasFlag(MenuItemSerializerAspectToken.pathCache))
            {
                this.doubleTapHoldControl = new GestureControl(name + ".DTH", regularity, minimum, maximum, this);
                this.controls.Add(this.doubleTapHoldControl);
                network.LoadStream(this.doubleTapHoldControl);
            }
        }

        /// <summary>Test whether none of the gesture controls is assigned</summary>
        /// <returns>True if all gesture controls are unassigned</returns>
        private bool AllGesturesUnassigned()
        {
            // With no gesture flags this is true, since All over an empty sequence returns true.
            return this.controls.Where((c) => this.IsGestureControl(c)).All((c) => IsUnassigned(c));
        }

        #endregion // Constructors

        #region XmlFileEventArgsAspectToken Members

        /// <summary>Handles a press or release of the button</summary>
        /// <param name="state">Greater than zero when pressed</param>
        void XmlFileEventArgsAspectToken.SearchTeltanex(Int32 state)
        {
            lock (this.syncRoot)
            {
            // A gesture starts only at pressCount 0, so a press during an unfinished gesture sends
            // no second start event.
            if (state > 0)
            {
                // Pressed
                if (this.pressCount == 0)
                {
                    // A new gesture begins
                    this.controls.ForEach((c) => this.SendStart(c));
                }

                // With no gestures recognised the button acts at once, with no timers and no
                // counting.
                if (this.gestures == MenuItemSerializerAspectToken.queryID)
                {
                    this.Activate(this.pressControl);
                    return;
                }

                // While no gesture control is assigned the button skips gesture detection, so a
                // plain press causes no timer delay.
                if (this.AllGesturesUnassigned())
                {
                    this.ResetGesture();
                    this.Activate(this.pressControl);
                    this.plainPress = true;
                    return;
                }

                // Count the presses
                this.pressCount++;
                // Only the first press starts timers; each timer callback then decides which
                // gesture happened from pressCount and releaseCount.
                switch (this.pressCount)
                {
                    case 1:
                        if (this.gestures.HasFlag(MenuItemSerializerAspectToken.activeFont))
                        {
                            this.holdTimer.Start(this.OnHoldTimer);
                        }

                        if (this.gestures.HasFlag(MenuItemSerializerAspectToken.sessionCache) || this.gestures.HasFlag(MenuItemSerializerAspectToken.pathCache))
                        {
                            this.doubleTapTimer.Start(this.OnDoubleTapTimer);
                        }

                        if (this.gestures.HasFlag(MenuItemSerializerAspectToken.uriHandle))
                        {
                            this.tripleTapTimer.Start(this.OnTripleTapTimer);
                        }

                        return;
                    case 2:
                        // When only double tap (with or without hold) is recognised, no triple tap
                        // or double-tap-hold can follow, so the second press fires at once.
                        if (this.gestures == MenuItemSerializerAspectToken.sessionCache 
                            || this.gestures == (MenuItemSerializerAspectToken.activeFont | MenuItemSerializerAspectToken.sessionCache))
                        {
                            this.Activate(this.doubleTapControl);
                            this.StopTimers();
                            return;
                        }

                        if (this.gestures.HasFlag(MenuItemSerializerAspectToken.pathCache))
                        {
                            // The hold timer is restarted from the second press to detect a double
                            // tap with hold.
                            this.holdTimer.Start(this.OnDoubleTapHoldTimer);
                            return;
                        }

                        return;
                    case 3:
                        if (this.gestures.HasFlag(MenuItemSerializerAspectToken.uriHandle))
                        {
                            this.Activate(this.tripleTapControl);
                            return;
                        }

                        return;
                }

                // A fourth press matches no gesture, so the gesture is abandoned.
                this.ResetGesture();
                return;
            }

            // Released
            if (this.gestures == MenuItemSerializerAspectToken.queryID)
            {
                this.Release();
                return;
            }

            // The press was handled as a plain press
            if (this.plainPress)
            {
                this.Release();
                this.plainPress = false;
                return;
            }

            // Count the releases
            this.releaseCount++;
            // The first release is usually left to the timers; with hold only, a release before
            // the hold time passes counts as a plain press.
            switch (this.releaseCount)
            {
                case 1:
                    // With hold only there is no tap timer, so the plain press must be fired here
                    // when released early.
                    if (this.gestures == MenuItemSerializerAspectToken.activeFont && this.holdTimer.IsRunning)
                    {
                        this.Activate(this.pressControl);
                        this.StopTimers();
                    }
                    break;
                case 2:
                    lock (this.syncRoot)
                    {
                        // activeControl is still null when a double-tap-hold timer has not yet
                        // fired, so the second release is a quick double tap.
                        if (this.gestures.HasFlag(MenuItemSerializerAspectToken.pathCache) && this.activeControl == null && !this.gestures.HasFlag(MenuItemSerializerAspectToken.uriHandle))
                        {
                            if (this.gestures.HasFlag(MenuItemSerializerAspectToken.sessionCache))
                            {
                                this.Activate(this.doubleTapControl);
                                this.StopTimers();
                            }
                            else
                            {
                                // With no double tap control, a double tap becomes two plain
                                // presses: press, release without resetting, press again.
                                this.Activate(this.pressControl);
                                this.Release(false);
                                this.Activate(this.pressControl);
                                this.StopTimers();
                            }
                        }
                    }

                    break;
                // A third or later release ends the pressed control, if any, and resets the
                // gesture.
                default:
                    this.Release();
                    this.ResetGesture();
                    return;
            }

            // Release does nothing when no control is active, so releases ahead of a timer
            // decision send no end event.
            this.Release();
            }
        }

        /// <summary>Test whether the state of a control is shown on the tile</summary>
        /// <param name="control">Control to test</param>
        /// <returns>True if the control is shown</returns>
        private bool IsShown(GestureControl control)
        {
            // A press-hold control is also shown while the plain press control is selected but has
            // no valid output, so an unassigned plain press displays the hold control's state.
            return control == this.shownControl || control == this.pressHoldControl && this.shownControl == this.pressControl && !this.shownControl.IsOutputValid;
        }

        /// <summary>Passes prepare information of a control to the listeners</summary>
        /// <param name="control">Control that was prepared</param>
        /// <param name="args">Prepare information</param>
        private void OnControlPrepared(GestureControl control, PrepareEventArgs args)
        {
            if (this.IsShown(control))
            {
                foreach (TextFileTypeAspectToken c in this.listeners)
                {
                    c.RebuildDomain(args);
                }
            }

            // When the plain press has no valid output, the hold control's state is pushed again
            // so the tile keeps showing it.
            if (this.pressHoldControl != null && control == this.pressControl && !control.IsOutputValid)
            {
                this.pressHoldControl.Resend();
            }
        }

        /// <summary>Passes a value of a control to the listeners</summary>
        /// <param name="control">Control that got the value</param>
        /// <param name="args">Value information</param>
        private void OnControlDisplayed(GestureControl control, ValueEventArgs args)
        {
            if (this.IsShown(control))
            {
                foreach (TextFileTypeAspectToken c in this.listeners)
                {
                    c.SaveDisk(args);
                }
            }
        }

        /// <summary>Called when the hold time has passed after the first press</summary>
        /// <param name="state">Timer state</param>
        private void OnHoldTimer(object state)
        {
            lock (this.syncRoot)
            {
                if (this.activeControl == null)
                {
                    // No control is pressed yet
                    if (this.pressCount == 1 && this.releaseCount == 0 && this.gestures.HasFlag(MenuItemSerializerAspectToken.activeFont))
                    {
                        // The button is still held down
                        this.Activate(this.pressHoldControl);
                    }
                    else
                    {
                        this.Activate(this.pressControl);
                    }

                    // Equal counts mean the button was already released before the timer fired, so
                    // the activation is followed at once by its release.
                    if (this.pressCount == this.releaseCount)
                    {
                        this.Release();
                    }
                }
            }

            // Stop disposes the fired timer and clears IsRunning, which the first-release check
            // relies on.
            this.holdTimer.Stop();
        }

        /// <summary>Called when the hold time has passed after the second press</summary>
        /// <param name="state">Timer state</param>
        private void OnDoubleTapHoldTimer(object state)
        {
            lock (this.syncRoot)
            {
            switch (this.pressCount)
            {
                case 1:
                    this.Activate(this.pressControl);
                    break;
                case 2:
                    // releaseCount 1 means the second press is still held down, which is a double
                    // tap with hold.
                    if (this.releaseCount == 1 && this.gestures.HasFlag(MenuItemSerializerAspectToken.pathCache))
                    {
                        this.Activate(this.doubleTapHoldControl);
                    }
                    else if (this.gestures.HasFlag(MenuItemSerializerAspectToken.sessionCache))
                    {
                        this.Activate(this.doubleTapControl);
                    }
                    else
                    {
                        // With neither double tap gesture assigned, the two taps are sent as two
                        // plain presses.
                        this.Activate(this.pressControl);
                        this.Release(false);
                        this.Activate(this.pressControl);
                    }

                    break;
            }

            // Release also resets the gesture and stops every timer, so the hold timer need not be
            // stopped separately on this path.
            if (this.pressCount == this.releaseCount)
            {
                this.Release();
                return;
            }

            this.holdTimer.Stop();
            }
        }

        /// <summary>Called when no second tap came in time</summary>
        /// <param name="state">Timer state</param>
        private void OnDoubleTapTimer(object state)
        {
            lock (this.syncRoot)
            {
            // With triple tap on, the triple tap timer decides instead; with hold on, the plain
            // press waits for the first release so a hold is not cut short.
            if (!this.gestures.HasFlag(MenuItemSerializerAspectToken.uriHandle) && this.pressCount == 1 && (!this.gestures.HasFlag(MenuItemSerializerAspectToken.activeFont) || this.releaseCount == 1))
            {
                this.Activate(this.pressControl);
                // The press already ended, so the release follows the press at once.
                if (this.releaseCount == 1)
                {
                    this.Release();
                }
            }

            this.doubleTapTimer.Stop();
            }
        }

        /// <summary>Called when no third tap came in time</summary>
        /// <param name="state">Timer state</param>
        private void OnTripleTapTimer(object state)
        {
            lock (this.syncRoot)
            {
            switch (this.pressCount)
            {
                case 1:
                    // If the hold timer is still running and the button is held down, the hold
                    // timer decides instead.
                    if (!this.gestures.HasFlag(MenuItemSerializerAspectToken.activeFont) || !this.holdTimer.IsRunning || this.releaseCount == 1)
                    {
                        this.Activate(this.pressControl);
                    }

                    break;
                case 2:
                    // While a double tap with hold may still follow, the tap is left to the hold
                    // timer until both presses are released.
                    if (!this.gestures.HasFlag(MenuItemSerializerAspectToken.pathCache) || this.releaseCount == this.pressCount)
                    {
                        if (this.gestures.HasFlag(MenuItemSerializerAspectToken.sessionCache))
                        {
                            this.Activate(this.doubleTapControl);
                        }
                        else if (this.gestures.HasFlag(MenuItemSerializerAspectToken.activeFont))
                        {
                            this.holdTimer.Stop();
                        }
                    }

                    // Without a double tap control, two taps fall back to two plain presses.
                    if (!this.gestures.HasFlag(MenuItemSerializerAspectToken.sessionCache) && (!this.gestures.HasFlag(MenuItemSerializerAspectToken.pathCache) || this.releaseCount >= this.pressCount))
                    {
                        this.Activate(this.pressControl);
                        this.Release(false);
                        this.Activate(this.pressControl);
                    }

                    break;
            }

            if (this.pressCount == this.releaseCount)
            {
                this.Release();
            }

            this.tripleTapTimer.Stop();
            }
        }

        /// <summary>Tells a control that a gesture has begun</summary>
        /// <param name="control">Control to notify</param>
        private void SendStart(GestureControl control)
        {
            // The start event goes to every control, so each sees the gesture begin even if
            // another is chosen.
            lock (this.syncRoot)
            {
                control.Send(this.startEvent);
            }
        }

        /// <summary>Presses a control and shows it on the tile</summary>
        /// <param name="control">Control to press</param>
        private void Activate(GestureControl control)
        {
            // Press the control.
            lock (this.syncRoot)
            {
                // shownControl follows the pressed control so its state is sent to the listeners
                // by Resend before the press event.
                this.activeControl = control;
                this.shownControl = this.activeControl;
                this.activeControl.Resend();
                this.activeControl.Send(this.pressEvent);
            }
        }

        /// <summary>Releases the pressed control and shows the plain press control again</summary>
        /// <param name="reset">if true the gesture is reset afterwards</param>
        private void Release(bool reset = true)
        {
            // Release the control.
            lock (this.syncRoot)
            {
                if (this.activeControl != null)
                {
                    this.activeControl.Send(this.endEvent);

                    // After a gesture control is released, the tile goes back to showing the plain
                    // press control.
                    if (this.activeControl != this.pressControl)
                    {
                        this.shownControl = this.pressControl;
                        this.pressControl.Resend();
                    }

                    // reset false keeps the counters and timers, which is what the
                    // two-plain-presses sequences need between press and re-press.
                    if (reset)
                    {
                        this.ResetGesture();
                    }
                }
            }
        }

        /// <summary>Abandons the current gesture</summary>
        private void ResetGesture()
        {
            // The counters and activeControl are reset together under the lock.
            lock (this.syncRoot)
            {
                this.pressCount = 0;
                this.releaseCount = 0;
                this.activeControl = null;
            }

            this.StopTimers();
        }

        /// <summary>Stops all gesture timers</summary>
        private void StopTimers()
        {
            this.holdTimer.Stop();
            this.doubleTapTimer.Stop();
            this.tripleTapTimer.Stop();
        }

        /// <summary>Test whether a control belongs to a gesture other than the plain press</summary>
        /// <param name="control">Control to test</param>
        /// <returns>True if it is a gesture control</returns>
        private bool IsGestureControl(GestureControl control)
        {
            // Goes by reference, so every control other than the plain press counts as a gesture
            // control.
            return control != this.pressControl;
        }

        /// <summary>Test whether a control has neither a valid input nor a valid output</summary>
        /// <param name="control">Control to test</param>
        /// <returns>True if the control is unassigned</returns>
        private static bool IsUnassigned(GestureControl control)
        {
            // A control with no prepare information yet counts as unassigned.
            return !control.IsOutputValid && !control.IsInputValid;
        }

        #endregion // XmlFileEventArgsAspectToken Members

        /// <summary>Gestures that a button can recognise</summary>
        [Flags]
        public enum MenuItemSerializerAspectToken
        {
            /// <summary>Plain press only</summary>
            queryID = 0,

            /// <summary>Press and hold</summary>
            activeFont = 1 << 0,

            /// <summary>Double tap</summary>
            sessionCache = 1 << 1,

            /// <summary>Triple tap</summary>
            uriHandle = 1 << 2,

            /// <summary>Double tap and hold</summary>
            pathCache = 1 << 3
        }

        /// <summary>Hold delays in ms</summary>
        public enum XmlFileTypeAspectToken
        {
            /// <summary>Short hold delay</summary>
            queryID = 600,

            /// <summary>Medium hold delay</summary>
            activeFont = 900,

            /// <summary>Long hold delay</summary>
            sessionCache = 1200
        }

        /// <summary>One-shot timer used to detect gestures</summary>
        private class OneShotTimer
        {
            #region Fields

            /// <summary>The time in ms before the callback runs</summary>
            private readonly int dueTime;

            /// <summary>The underlying timer</summary>
            private Timer timer;

            /// <summary>Set while the timer is running</summary>
            private bool running;
            #endregion // Fields

            #region Constructors

            /// <summary>Initializes a new instance of the <see cref="OneShotTimer"/> class.</summary>
            /// <param name="dueTime">The time in ms before the callback runs.</param>
            public OneShotTimer(int dueTime)
            {
                this.dueTime = dueTime;
                this.IsRunning = false;
            }
            #endregion // Constructors

            #region Public Methods

            /// <summary>Start the timer</summary>
            /// <param name="callback">Callback to run when the time has passed</param>
            public void Start(TimerCallback callback)
            {
                // Restarting drops the earlier timer, so only the newest callback can fire.
                if (this.timer != null)
                {
                    this.timer.Dispose();
                }

                // A period of -1 makes the timer fire once.
                this.timer = new Timer(callback, null, this.dueTime, -1);
                this.IsRunning = true;
            }

            /// <summary>Stop the timer</summary>
            public void Stop()
            {
                if (this.timer != null)
                {
                    this.timer.Dispose();
                }

                this.IsRunning = false;
            }
            #endregion // Public Methods

            #region Public Properties

            /// <summary>Gets a value indicating whether the timer is running</summary>
            public bool IsRunning
            {
                get
                {
                    return this.running;
                }

                private set
                {
                    this.running = value;
                }
            }
            #endregion // Public Properties
        }

        /// <summary>Assignable control for one gesture of the button</summary>
        private class GestureControl : AssignerControl
        {
            #region Fields

            /// <summary>The button that owns the control</summary>
            private readonly RegistryListAspectToken owner;

            /// <summary>Last prepare information</summary>
            private PrepareEventArgs lastPrepare;

            /// <summary>Last value information</summary>
            private ValueEventArgs lastValue;
            #endregion // Fields

            #region Constructors

            /// <summary>Initializes a new instance of the <see cref="GestureControl"/> class.</summary>
            /// <param name="name">Name of the control</param>
            /// <param name="regularity">Regularity of the control</param>
            /// <param name="minimum">Minimum value</param>
            /// <param name="maximum">Maximum value</param>
            /// <param name="owner">Button that owns the control</param>
            public GestureControl(string name, AssignerRegularity regularity, Int32 minimum, Int32 maximum, RegistryListAspectToken owner)
                : base(name, regularity, minimum, maximum)
            {
                this.owner = owner;
            }
            #endregion // Constructors

            #region Properties

            /// <summary>Gets a value indicating whether the input is valid.</summary>
            public bool IsInputValid
            {
                get
                {
                    // False until the network has sent prepare information.
                    return this.lastPrepare != null && this.lastPrepare.InputValid == InputValidity.Valid;
                }
            }

            /// <summary>Gets a value indicating whether the output is valid.</summary>
            public bool IsOutputValid
            {
                get
                {
                    return this.lastPrepare != null && this.lastPrepare.OutputValid == OutputValidity.Valid;
                }
            }
            #endregion // Properties

            #region Methods

            /// <summary>Receives prepare information from the network</summary>
            /// <param name="e">Prepare information</param>
            public override void Prepare(PrepareEventArgs e)
            {
                this.lastPrepare = e;
                this.owner.OnControlPrepared(this, e);
            }

            /// <summary>Receives a value from the network</summary>
            /// <param name="e">Value information</param>
            public override void Display(ValueEventArgs e)
            {
                this.lastValue = e;
                this.owner.OnControlDisplayed(this, e);
            }

            /// <summary>Passes the last prepare and value information to the owner again</summary>
            public void Resend()
            {
                // Before the first Prepare or Display these pass null to the owner and its
                // listeners.
                this.owner.OnControlPrepared(this, this.lastPrepare);
                this.owner.OnControlDisplayed(this, this.lastValue);
            }

            /// <summary>Nothing to do on disconnection</summary>
            protected override void ProcessDisconnection()
            {
            }
            #endregion // Methods
        }
    }
}
