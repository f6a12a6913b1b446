/*
 * Chooses which function group feeds one tile keypad control group: the test group in test mode;
 * when enabled, the main group if the keyboard is visible and not locked to user keys, otherwise
 * the user-key group; and no functions when disabled. Network listeners and the enabler update
 * state fields and call UpdateAssignment, which copies them into a shared snapshot under
 * updateLock and signals an AutoResetEvent. A background thread wakes on that signal, copies the
 * snapshot and makes the GroupManager call, so handlers never wait on the assignment itself. The
 * thread starts before any listener is attached, so it is already waiting when the first change
 * arrives.
 */
using System;
using System.Threading;
using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.GraphicsAssignerLib.GroupAssigners;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.GraphicsAssignerLib

{
    public class TileKeypadGroupAssigner
    {
        public static readonly SeverityTraceSource s_trace = new SeverityTraceSource("TileKeypadGroupAssigner");

        private readonly ControlGroupId controlGroup;
        private readonly FunctionGroupId functionGroup;
        private readonly FunctionGroupId testFunctionGroup;
        private readonly FunctionGroupId userKeyFunctionGroup;

        /// <summary>
        /// updateLock guards only the updateInfo snapshot, and updateEvent wakes the assign thread
        /// after each snapshot change.
        /// </summary>
        private readonly object updateLock = new object();
        private readonly AutoResetEvent updateEvent = new AutoResetEvent(false);

        private bool testMode;
        private bool keyboardVisible;
        /// <summary>
        /// Set by the prepare event and consulted by the display event, so a keypad lock value is
        /// taken only after a prepare reported it valid.
        /// </summary>
        private OutputValidity keypadLockValidity;
        private bool lockToUserKeys;
        /// <summary>
        /// Shared snapshot written by UpdateAssignment and read by AssignThread, both under
        /// updateLock; as a struct it starts with every flag false.
        /// </summary>
        private UpdateInfo updateInfo;

        private readonly IHasGroupAssignmentEnableState groupAssignmentEnabler;

        public TileKeypadGroupAssigner(ControlGroupId ctrlGroup, FunctionGroupId fnGroup,
                                       FunctionGroupId testFnGroup, FunctionGroupId userKeyFnGroup,
                                       IHasGroupAssignmentEnableState groupAssignmentEnabler = null)
        {
            // A null enabler becomes one that is always enabled, so callers need not supply one.
            this.groupAssignmentEnabler = groupAssignmentEnabler ?? SimpleGroupAssignerEnabler.AlwaysEnabled;

            controlGroup = ctrlGroup;
            functionGroup = fnGroup;
            testFunctionGroup = testFnGroup;
            userKeyFunctionGroup = userKeyFnGroup;

            // A background thread does not keep the process alive when foreground threads end.
            var thread = new Thread(AssignThread)
                             {
                                 IsBackground = true,
                                 Name = string.Format("TileKeypadGroupAssigner {0} Assign Thread", ctrlGroup.Name)
                             };
            ThreadManager.Add(thread);
            thread.Start();

            this.groupAssignmentEnabler.EnableStateChanged += OnEnableStateChanged;

            var keyboardVisibleListener = new AutoEventAssignerControl(ctrlGroup.Name + ".KeyboardVisibleListener",
                                                     AssignerRegularity.PerMaster, 0, 0);
            keyboardVisibleListener.DisplayChanged += OnKeyboardVisibleChanged;
            // Keyboard visibility is read per console, not per master.
            Assigner.TheAssigner.AssignByName(keyboardVisibleListener, "Keyboard.Visible", AssignerRegularity.PerConsole, 0, 0,
                                              AssignerFunctionLocation.Here);

            // Starting invalid means a display change arriving before any valid prepare leaves
            // lockToUserKeys at false.
            keypadLockValidity = OutputValidity.OutputInvalid;
            lockToUserKeys = false;
            var keypadLockListener = new AutoEventAssignerControl(ctrlGroup.Name + ".KeypadLockToUserKeysListener",
                                                             AssignerRegularity.PerMaster, 0, 0);
            keypadLockListener.PrepareChanged += OnKeypadLockPrepareChanged;
            keypadLockListener.DisplayChanged += OnKeypadLockDisplayChanged;
            Assigner.TheAssigner.AssignByName(keypadLockListener, "KeypadLockMode", AssignerRegularity.PerConsole, 0, 0,
                                              AssignerFunctionLocation.Here);
        }

        private void OnEnableStateChanged(object sender, EventArgs e)
        {
            UpdateAssignment();
        }

        private void OnKeyboardVisibleChanged(object sender, ValueEventArgs e)
        {
            var args = e as LedValueEventArgs;
            if (args == null) return;

            keyboardVisible = args.LedStatus == LedStatus.On;

            // In test mode the new value is only recorded; leaving test mode calls
            // UpdateAssignment, which then publishes the latest value.
            if (!testMode)
            {
                UpdateAssignment();
            }
        }

        private void OnKeypadLockPrepareChanged(object sender, PrepareEventArgs e)
        {
            keypadLockValidity = e.OutputValid;
        }

        private void OnKeypadLockDisplayChanged(object sender, ValueEventArgs e)
        {
            var args = e as LedValueEventArgs;
            if (args == null) return;

            // An invalid lock output keeps the previous lockToUserKeys value, but the update below
            // still runs.
            if (keypadLockValidity == OutputValidity.OutputValid)
            {
                lockToUserKeys = args.LedStatus == LedStatus.On;
            }

            if (!testMode)
            {
                UpdateAssignment();
            }
        }

        public void SetTestMode(bool inTestMode)
        {
            // Repeating the current mode does nothing, so no redundant reassignment is queued.
            if (testMode != inTestMode)
            {
                testMode = inTestMode;
                UpdateAssignment();
            }
        }

        private void UpdateAssignment()
        {
            lock (updateLock)
            {
                updateInfo.testMode = testMode;
                updateInfo.keyboardVisible = keyboardVisible;
                updateInfo.lockToUserKeys = lockToUserKeys;
                // Test mode forces Enabled, so a disabled enabler cannot blank the test group.
                updateInfo.enableState = testMode
                                             ? GroupAssignerEnableState.Enabled
                                             : groupAssignmentEnabler.EnableState;
            }
            // Signalled outside the lock; several Set calls before the thread wakes collapse into
            // one wake, and that wake reads only the latest snapshot.
            updateEvent.Set();
        }

        private void AssignThread()
        {
            ThreadManager.Add((string)null);
            var info = new UpdateInfo();

            // WaitOne with no timeout only returns true, so this loop runs for the life of the
            // process.
            while (updateEvent.WaitOne())
            {
                // Any exception is traced and the loop continues, so one failed assignment does
                // not stop later updates.
                try
                {
                    lock (updateLock)
                    {
                        // Copying under the lock gives a consistent set of flags; the GroupManager
                        // calls below then run without holding it.
                        info.CopyFrom(updateInfo);
                    }

                    if (info.testMode)
                    {
                        Singleton<GroupManager>.Instance.Assign(controlGroup, testFunctionGroup);
                    }
                    // Don't do a test mode change when disabled
                    else if (info.enableState == GroupAssignerEnableState.Enabled)
                    {
                        // This reads the snapshot of lockToUserKeys, so lock and visibility come
                        // from the same state; a later lock change queues its own update.
                        if (info.keyboardVisible && !info.lockToUserKeys)
                        {
                            Singleton<GroupManager>.Instance.Assign(controlGroup, functionGroup);
                        }
                        else
                        {
                            // Reached when the keyboard is hidden or the keypad is locked to user
                            // keys, for example visible with lock on.
                            Singleton<GroupManager>.Instance.Assign(controlGroup, userKeyFunctionGroup);
                        }
                    }
                    else
                    {
                        // Disabled and not in test mode: the control group is left with no
                        // functions.
                        Singleton<GroupManager>.Instance.AssignNoFunctions(controlGroup);
                    }
                }
                catch (Exception e)
                {
                    s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, e.Message);
                }
            }
        }

        /// <summary>
        /// Value type, so the thread's copy is independent of later writes to updateInfo.
        /// </summary>
        private struct UpdateInfo
        {
            public bool testMode;
            public bool keyboardVisible;
            public bool lockToUserKeys;
            public GroupAssignerEnableState enableState;

            public void CopyFrom(UpdateInfo other)
            {
                testMode = other.testMode;
                keyboardVisible = other.keyboardVisible;
                enableState = other.enableState;
                lockToUserKeys = other.lockToUserKeys;
            }
        }
    }
}
