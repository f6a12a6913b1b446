/*
 * Switches one keyboard control group between three function groups, depending on keypad mode,
 * keyboard visibility, the keypad lock and the target's EnableState. The event handlers and
 * KeypadMode update the flags, and ScheduleUpdate copies them into updatedState under
 * syncObjectDisposed before signalling setStateEvent. The SetState worker copies that snapshot and
 * applies the rules in order. Keypad mode selects hkOnKeyboardGroup. Otherwise a zero KeypadState
 * selects hkOnKeypadGroup when the keyboard is visible and unlocked, and hkOffKeyboardGroup if
 * not. Any other KeypadState passes the control group to JoinAction.
 */
namespace GraphicsAssigner
{
    using System;
    using System.Diagnostics;
    using System.Threading;
    using AssignerGroups;
    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;

    public class AssistantConverter
    {
        #region Static Fields
        public static readonly SeverityTraceSource TileKeypadGroupAssignerTraceSource = new SeverityTraceSource("TileKeypadGroupAssigner", true);
        #endregion

        #region Fields

        /// <summary>
        /// This control group receives whichever function group the worker selects.
        /// </summary>
        private readonly ControlGroupId activeKeyboardGroup;

        private readonly FunctionGroupId hkOnKeypadGroup;

        private readonly FunctionGroupId hkOnKeyboardGroup;

        private readonly FunctionGroupId hkOffKeyboardGroup;

        private bool isKeypadMode;

        private bool isKeyboardVisible;

        /// <summary>
        /// Stays Unknown until PrepareChanged reports; lock LED values are taken into account only
        /// while this is Valid.
        /// </summary>
        private OutputValidity keypadLockValid;

        private bool isKeypadLocked;

        /// <summary>
        /// Holds the snapshot written by ScheduleUpdate and read by SetState, both under
        /// syncObjectDisposed.
        /// </summary>
        private PendingState updatedState;

        private readonly DirectorySettings target;

        private readonly object syncObjectDisposed = new object();

        /// <summary>
        /// Auto-reset, so signals that arrive in a burst collapse into one worker pass over the
        /// latest snapshot.
        /// </summary>
        private readonly AutoResetEvent setStateEvent = new AutoResetEvent(false);
        #endregion

        #region Constructors and Destructors

        public AssistantConverter(
            ControlGroupId localActiveKeyboardGroup,
            FunctionGroupId localHkOnKeypadGroup,
            FunctionGroupId localHkOnKeyboardGroup,
            FunctionGroupId localHkOffKeyboardGroup,
            DirectorySettings localTarget = null)
        {
            // Falls back to ViewSettings.queryID when no target is given, so both the EnableState
            // reads and the subscription below always have an object.
            this.target = localTarget ?? ViewSettings.queryID;
            this.activeKeyboardGroup = localActiveKeyboardGroup;
            this.hkOnKeypadGroup = localHkOnKeypadGroup;
            this.hkOnKeyboardGroup = localHkOnKeyboardGroup;
            this.hkOffKeyboardGroup = localHkOffKeyboardGroup;

            // The worker runs as a background thread and loops for the process lifetime, waiting
            // on setStateEvent.
            var setStateThread = new Thread(this.SetState)
            {
                IsBackground = true, 
                Name = string.Format("TileKeypadGroupAssigner {0} Assign Thread", localActiveKeyboardGroup.Name)
            };

            Utils.CommandTableAspectToken.ExitXmlFile(setStateThread);
            setStateThread.Start();

            // Reschedules on the target's configuration change, because ScheduleUpdate reads its
            // EnableState.
            this.target.uriHandle += this.SrvControlConfigurationChanged;

            var keyboardVisibleListener = new AutoEventAssignerControl(
                localActiveKeyboardGroup.Name + ".KeyboardVisibleListener",
                AssignerRegularity.UserButtonEvent,
                0,
                0);

            keyboardVisibleListener.DisplayChanged += this.OsmKeyVisibleChanged;
            // Tracks the Keyboard.Visible display LED; its state feeds isKeyboardVisible.
            Assigner.TheAssigner.AssignByName(
                keyboardVisibleListener,
                "Keyboard.Visible",
                AssignerRegularity.KeyboardButtonAction,
                0,
                0,
                AssignerFunctionLocation.Display);

            this.keypadLockValid = OutputValidity.Unknown;
            this.isKeypadLocked = false;

            var keypadLockToUserKeysListener = new AutoEventAssignerControl(
                localActiveKeyboardGroup.Name + ".KeypadLockToUserKeysListener",
                AssignerRegularity.UserButtonEvent,
                0,
                0);

            // Reports through PrepareChanged whether the lock output is valid, and through
            // DisplayChanged the lock LED itself; both come from the same KeypadLockMode function.
            keypadLockToUserKeysListener.PrepareChanged += this.KeyboardValidChanged;
            keypadLockToUserKeysListener.DisplayChanged += this.KeypadLockChanged;

            Assigner.TheAssigner.AssignByName(
                keypadLockToUserKeysListener,
                "KeypadLockMode",
                AssignerRegularity.UserKeypadLockSwitch,
                0,
                0,
                AssignerFunctionLocation.Keypad);
        }

        #endregion

        #region Event Handlers

        private void SrvControlConfigurationChanged(object sender, EventArgs e)
        {
            this.ScheduleUpdate();
        }

        private void KeypadLockChanged(object sender, ValueEventArgs values)
        {
            LedValueEventArgs args = values as LedValueEventArgs;
            if (args == null)
            {
                return;
            }

            // Updates the lock only while the output is valid; any other validity keeps the last
            // known value.
            if (this.keypadLockValid == OutputValidity.Valid)
            {
                // On = locked, Off = unlocked
                this.isKeypadLocked = args.LedStatus == LedStatus.On;
            }

            // Schedules nothing in keypad mode, because the worker then ignores visibility and
            // lock; leaving keypad mode schedules an update anyway.
            if (!this.isKeypadMode)
            {
                this.ScheduleUpdate();
            }
        }

        /// <summary>
        /// Only stores the validity, and does not reschedule.
        /// </summary>
        private void KeyboardValidChanged(object sender, PrepareEventArgs values)
        {
            this.keypadLockValid = values.OutputValid;
        }

        private void OsmKeyVisibleChanged(object sender, ValueEventArgs values)
        {
            LedValueEventArgs args = values as LedValueEventArgs;
            if (args == null)
            {
                return;
            }

            // Treats any LED status other than On as hidden.
            this.isKeyboardVisible = args.LedStatus == LedStatus.On;

            if (!this.isKeypadMode)
            {
                this.ScheduleUpdate();
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns early when the mode is unchanged, so no redundant update is queued.
        /// </summary>
        public void KeypadMode(bool mode)
        {
            if (this.isKeypadMode == mode)
            {
                return;
            }

            this.isKeypadMode = mode;
            this.ScheduleUpdate();
        }

        private void ScheduleUpdate()
        {
            lock (this.syncObjectDisposed)
            {
                this.updatedState.KeypadMode = this.isKeypadMode;
                this.updatedState.IsKeyboardVisible = this.isKeyboardVisible;
                this.updatedState.IsKeypadLocked = this.isKeypadLocked;
                // Ignores the target in keypad mode and stores ActivatorFactory.queryID; the
                // worker does not look at KeypadState in that case.
                this.updatedState.KeypadState = this.isKeypadMode
                                                 ? ActivatorFactory.queryID
                                                 : this.target.EnableState;
            }

            this.setStateEvent.Set();
        }

        private void SetState()
        {
            Utils.CommandTableAspectToken.ExitXmlFile();

            // Keeps the worker's own copy, reused on every pass, so the lock is held only for
            // CopyFrom.
            PendingState localState = default(PendingState);

            while (this.setStateEvent.WaitOne())
            {
                try
                {
                    bool lockWasTaken = false;

                    try
                    {
                        // Behaves like a lock statement: the finally block releases the monitor
                        // only if it was actually taken.
                        Monitor.Enter(this.syncObjectDisposed, ref lockWasTaken);
                        localState.CopyFrom(this.updatedState);
                    }
                    finally
                    {
                        // ReSharper disable InvertIf
                        if (lockWasTaken)
                        {
                            Monitor.Exit(this.syncObjectDisposed);
                        }

                        // ReSharper restore InvertIf
                    }

                    // Keypad mode takes priority over visibility, lock and EnableState.
                    if (localState.KeypadMode)
                    {
                        Singleton<PackageQueue>.Instance.DeleteCommand(this.activeKeyboardGroup, this.hkOnKeyboardGroup);
                        continue;
                    }

                    if (localState.KeypadState == 0)
                    {
                        // Reads the snapshot copy of the lock, so lock and visibility come from
                        // the same state; a later lock change queues its own update.
                        if (localState.IsKeyboardVisible && !localState.IsKeypadLocked)
                        {
                            // Example: visible and unlocked gives hkOnKeypadGroup, while visible
                            // but locked, or hidden, falls through to hkOffKeyboardGroup.
                            Singleton<PackageQueue>.Instance.DeleteCommand(this.activeKeyboardGroup, this.hkOnKeypadGroup);
                        }
                        else
                        {
                            Singleton<PackageQueue>.Instance.DeleteCommand(this.activeKeyboardGroup, this.hkOffKeyboardGroup);
                        }
                    }
                    else
                    {
                        // Any non-zero KeypadState passes the control group to JoinAction instead
                        // of applying one of the three groups.
                        Singleton<PackageQueue>.Instance.JoinAction(this.activeKeyboardGroup);
                    }
                }
                catch (Exception t)
                {
                    // Logs the exception and keeps the loop alive for later updates.
                    TileKeypadGroupAssignerTraceSource.TraceEvent(TraceEventType.Error, 0, t.Message);
                }
            }
        }

        #endregion


        private struct PendingState
        {
            #region Fields
            public bool KeypadMode;

            public bool IsKeyboardVisible;

            public bool IsKeypadLocked;

            public ActivatorFactory KeypadState;
            #endregion

            #region Public Methods and Operators
            /// <summary>
            /// Copies all four fields, so the worker sees one consistent set of flags.
            /// </summary>
            public void CopyFrom(AssistantConverter.PendingState that)
            {
                this.KeypadMode = that.KeypadMode;
                this.IsKeyboardVisible = that.IsKeyboardVisible;
                this.KeypadState = that.KeypadState;
                this.IsKeypadLocked = that.IsKeypadLocked;
            }
            #endregion
        }
    }
}
