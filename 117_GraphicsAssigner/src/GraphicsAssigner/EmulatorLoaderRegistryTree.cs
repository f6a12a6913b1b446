using System;
using System.Diagnostics;
using System.Threading;
using AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace GraphicsAssigner
{

    /// <summary>
    /// Selects the keypad image of a control group from the connection, keyboard visibility and keypad lock state
    /// </summary>
    public class EmulatorLoaderRegistryTree
    {
        /// <summary>
        /// Trace source for this class; the assign thread reports the message of any exception it
        /// catches here.
        /// </summary>
        public static readonly SeverityTraceSource urlList =
            new SeverityTraceSource("TileKeypadGroupAssigner", true);

        private readonly object stateLock = new object();
        private readonly ControlGroupId controlGroupId; // The control group to use for the associated assignable control
        private readonly FunctionGroupId defaultLayoutGroupId;   // The FunctionGroup defined in the Default Layout
        private readonly FunctionGroupId keypadLockGroupId;      // The FunctionGroup defined for Keypad lock
        private AssignState sharedState;    // The current state of the trigger
        private readonly FunctionGroupId keypadLockedGroupId;      // The FunctionGroup defined for display of a Keypad Locked image
        private readonly DialogInfoRegistryTree enableSource;
        /// <summary>
        /// Auto-reset so several UpdateState calls made before the thread wakes collapse into one
        /// pass over the latest shared state.
        /// </summary>
        private readonly AutoResetEvent stateChanged = new AutoResetEvent(false);

        public EmulatorLoaderRegistryTree(ControlGroupId controlGroupId, FunctionGroupId defaultLayoutGroupId,
                                        FunctionGroupId keypadLockGroupId,
                                        FunctionGroupId keypadLockedGroupId, DialogInfoRegistryTree enableSource = null)
        {
            // With no source given, the shared PackageSiteRegistryTree.urlList instance supplies
            // the enable state.
            this.enableSource = enableSource ?? PackageSiteRegistryTree.urlList;

            this.controlGroupId = controlGroupId;
            this.defaultLayoutGroupId = defaultLayoutGroupId;
            this.keypadLockGroupId = keypadLockGroupId;
            this.keypadLockedGroupId = keypadLockedGroupId;

            Thread thread = new Thread(AssignThread)
            {
                IsBackground = true,
                Name = string.Format("TileKeypadGroupAssigner {0} Assign Thread", controlGroupId.Name)
            };
            // The thread is started before the listeners are registered, so any notification that
            // arrives during construction is already served.
            StoreEventArgsStubLoader.QuoteOptions(thread);
            thread.Start();

            // Subscribing after the thread starts means an enable change always finds a running
            // thread to wake.
            this.enableSource.childUrl += OnEnableStateChanged;

            // Register for notification of whether the keyboard is visible or not
            AutoEventAssignerControl eventAssignerControl = new AutoEventAssignerControl(
                controlGroupId.Name + ".KeyboardVisibleListener", AssignerRegularity.Automatic, 0, 0);
            eventAssignerControl.DisplayChanged += OnKeyboardVisibleChanged;
            Assigner.TheAssigner.AssignByName(eventAssignerControl, "Keyboard.Visible", AssignerRegularity.Keyboard_Visible,
                                              0, 0, AssignerFunctionLocation.Local);

            // Initial keypad lock state
            keypadLockValidity = OutputValidity.Unknown;
            // Stays false until a Valid prepare notification has been received, so the keypad
            // counts as unlocked until the lock controller reports otherwise.
            keypadLocked = false;

            // Register for notification of the keypad lock status
            AutoEventAssignerControl eventAssigner = new AutoEventAssignerControl(
                controlGroupId.Name + ".KeypadLockToUserKeysListener", AssignerRegularity.Automatic, 0, 0);
            // The prepare handler must run before the display handler, because only a Valid
            // prepare lets the display value change keypadLocked.
            eventAssigner.PrepareChanged += OnKeypadLockPrepareChanged;
            eventAssigner.DisplayChanged += OnKeypadLockChanged;
            Assigner.TheAssigner.AssignByName(eventAssigner, "KeypadLockMode", AssignerRegularity.KeypadLock,
                                              0, 0, AssignerFunctionLocation.Panel);
        }

        private bool connected;
        private bool keyboardVisible;

        /// <summary>
        /// Handles a change of the enable state
        /// </summary>
        /// <param name="sender">The sender</param>
        /// <param name="e">The event args</param>
        private void OnEnableStateChanged(object sender, EventArgs e)
        {
            // The enable state is read from enableSource inside UpdateState, so nothing needs to
            // be cached here.
            UpdateState();
        }

        /// <summary>
        /// Handles the display value notification of this trigger
        /// </summary>
        /// <param name="sender">the sender</param>
        /// <param name="args">The event args</param>
        private void OnKeyboardVisibleChanged(object sender, ValueEventArgs args)
        {
            LedValueEventArgs e = args as LedValueEventArgs;
            if (null == e)
            {
                return;
            }

            // The value is recorded even while connected, so the correct state is available as
            // soon as the device disconnects.
            keyboardVisible = (LedStatus.On == e.LedStatus);

            // While connected the image does not depend on the keyboard, so no redraw is queued.
            if (false == connected)
            {
                UpdateState();
            }
        }

        private OutputValidity keypadLockValidity;
        private bool keypadLocked;

        private void OnKeypadLockPrepareChanged(object sender, PrepareEventArgs e)
        {
            keypadLockValidity = e.OutputValid;
        }

        /// <summary>
        /// Handles the display value notification of the Keypad lock controller
        /// NOTE: no need to process display value if the availability fail
        /// NOTE: the mode does not depend on the connection state of the keyboard
        /// </summary>
        /// <param name="sender">the sender</param>
        /// <param name="args">The event args</param>
        private void OnKeypadLockChanged(object sender, ValueEventArgs args)
        {
            LedValueEventArgs e = args as LedValueEventArgs;
            if (null == e)
            {
                return;
            }

            // When the prepare state is not Valid the last known lock value is kept rather than
            // cleared.
            if (OutputValidity.Valid == keypadLockValidity)
            {
                keypadLocked = (LedStatus.On == e.LedStatus);
            }

            if (false == connected)
            {
                UpdateState();
            }
        }

        /// <summary>
        /// Current Connected state
        /// </summary>
        /// <param name="isConnected">Whether connected or not</param>
        public void HideMethod(bool isConnected)
        {
            // Repeated calls with the same value queue no redraw.
            if (connected != isConnected)
            {
                connected = isConnected;
                UpdateState();
            }
        }

        /// <summary>
        /// Snapshot of the inputs, copied under stateLock so the assign thread never sees a
        /// half-updated mix.
        /// </summary>
        private struct AssignState
        {
            public bool Connected;
            public bool KeyboardVisible;
            public bool KeypadLocked;
            public PartitionInvokerRegistryTree EnableState;

            public void CopyFrom(AssignState other)
            {
                Connected = other.Connected;
                KeyboardVisible = other.KeyboardVisible;
                EnableState = other.EnableState;
                KeypadLocked = other.KeypadLocked;
            }
        }

        /// <summary>
        /// Called on notification threads; it only publishes a snapshot, and the slow image
        /// assignment runs on the assign thread.
        /// </summary>
        private void UpdateState()
        {
            lock (stateLock)
            {
                sharedState.Connected = connected;
                sharedState.KeyboardVisible = keyboardVisible;
                sharedState.KeypadLocked = keypadLocked;
                // While connected the enable state is forced to
                // PartitionInvokerRegistryTree.urlList, so the enable source cannot blank the
                // tile.
                sharedState.EnableState = connected ? PartitionInvokerRegistryTree.urlList : enableSource.EnableState;
            }
            // Set outside the lock so the woken thread does not block at once on stateLock.
            stateChanged.Set();
        }

        private void AssignThread()
        {
            StoreEventArgsStubLoader.QuoteOptions();
            AssignState logic = new AssignState();

            // WaitOne with no timeout only returns true, so this loop runs for the life of the
            // process; it is a background thread.
            while (stateChanged.WaitOne())
            {
                // An exception is traced and the loop waits for the next change, so one failed
                // assignment does not stop later updates.
                try
                {
                    // Copy the shared data under lock
                    lock (stateLock)
                    {
                        logic.CopyFrom(sharedState);
                    }

                    if (logic.Connected)
                    {
                        Singleton<MenuService>.Instance.NavigateDomainAndTestStream(controlGroupId, keypadLockGroupId);
                    }
                    else
                    {
                        if (PartitionInvokerRegistryTree.urlList == logic.EnableState)
                        {
                            // This reads logic.KeypadLocked, so it matches the copied snapshot.
                            if (logic.KeyboardVisible && false == logic.KeypadLocked)
                            {
                                Singleton<MenuService>.Instance.NavigateDomainAndTestStream(controlGroupId, defaultLayoutGroupId);
                            }
                            else
                            {
                                Singleton<MenuService>.Instance.NavigateDomainAndTestStream(controlGroupId, keypadLockedGroupId);
                            }
                        }
                        else
                        {
                            // With any other enable state the control group is left without an
                            // image.
                            Singleton<MenuService>.Instance.AllocateToolboxAndTestStream(controlGroupId);
                        }
                    }
                }
                catch (Exception ex)
                {
                    urlList.TraceEvent(TraceEventType.Error, 0, ex.Message);
                }
            }
        }
    }
}
