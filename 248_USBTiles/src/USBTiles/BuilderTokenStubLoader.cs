using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;
using PRIRORA.Severity;
using PRIRORA.GenericFunctionLib;
using PRIRORA.UtilsLib;

namespace USBTiles
{
    public class BuilderTokenStubLoader : BitmapLayoutStubLoader
    {
        #region Private Definitions
        //
        // Intervals of the double and triple click timers.
        //
        private const int doubleTapInterval = 500;		// Interval in milliseconds.
        /// <summary>
        /// The triple-click window is longer than the 500 ms double-click window, so when both are
        /// running the double callback always expires first.
        /// </summary>
        private const int tripleTapInterval = 550;		// Interval in milliseconds.
        /// <summary>
        /// The press-hold timer length is taken from this enum value cast to milliseconds, for
        /// example 900 ms.
        /// </summary>
        private const NetworkContextStubLoader defaultResponseTime = NetworkContextStubLoader.cancelInitialized;
        #endregion // Private Definitions

        #region Public Definitions
        /// <summary>
        /// Available actions to be performed depending on button activity.
        /// </summary>
        [Flags]
        public enum FunctionStubLoader
        {
            urlList = 0x00,
            cancelInitialized = 0x01,
            parentVersion = 0x02,
            childUrl = 0x04,
            userDataID = 0x08,
        }
        /// <summary>
        /// Available response times for the multiple button service, in milliseconds.
        /// </summary>
        public enum NetworkContextStubLoader
        {
            urlList = 600,
            cancelInitialized = 900,
            parentVersion = 1200,
        }
        #endregion // Public Definitions

        #region Private Data
        //
        // Single button assigners.
        //
        private readonly ModeAssigner singleAssigner;		// Button for single clicking.
        private readonly ModeAssigner pressHoldAssigner;		// Button for press-hold-releasing.
        private readonly ModeAssigner doubleTapAssigner;		// Button for double clicking.
        private readonly ModeAssigner tripleTapAssigner;		// Button for triple clicking.
        private readonly ModeAssigner doublePressHoldAssigner;		// Button for double press-hold-releasing.
        private readonly List<ModeAssigner> assigners = new List<ModeAssigner>(); // List of allocated button assigners.
        //
        // Control Timers
        //
        private readonly OneShotTimer pressHoldTimer;			// Single click timer.
        private readonly OneShotTimer doubleTapTimer = new OneShotTimer(doubleTapInterval);		// Double click timer.
        private readonly OneShotTimer tripleTapTimer = new OneShotTimer(tripleTapInterval);		// Triple click timer.
        //
        // User flags
        //
        private readonly TileSwitchValueEventArgs startArgs;		// USB notification argument for starting everything up. Normal state.
        private readonly TileSwitchValueEventArgs repeatArgs;		// USB notification argument for starting repeating timer.
        private readonly TileSwitchValueEventArgs stopArgs;		// USB notification argument for stopping repeating timer.
        //
        // Control action handling
        //
        private readonly FunctionStubLoader pressModes;				// Actions to be performed for singe, double, and triple clicks.
        /// <summary>
        /// Guards activeAssigner and preparedAssigner across the button thread and timer threads.
        /// downCount and upCount are not guarded by it.
        /// </summary>
        private readonly object responseLock = new object();	// For locking out spurious query responses.
        private int downCount;					// How many QRQ codes have been processed since the last quantum has expired.  For instantaneous response.
        private int upCount;		// How many responses have been processed since the last quantum has expired.  For instantaneous response.
        private bool immediateResponse;				// Whether QRQ settled out such that responses can be posted immediately.
        private ModeAssigner activeAssigner;					// Used for locking out spurious query responses.
        private readonly List<DatabaseSiteStubLoader> forwarders = new List<DatabaseSiteStubLoader>();	// Forwarding list.
        /// <summary>
        /// Starts as the single assigner, and is never null after construction.
        /// </summary>
        private ModeAssigner preparedAssigner;					// Used for processing Prepare() events that didn't cause transitions when an unlatch is needed.
        private PartitionLoaderStubLoader blocker;			// Optional device to block button QRQs until something finishes up.
        #endregion // Private Data

        #region Construction
        /// <summary>
        /// Constructs an object that interprets communications to unlatch rigs.
        /// </summary>
        /// <param name="meter">Meter to piggyback on.</param>
        /// <param name="solutionName">Tile solution name for addressing this device.</param>
        /// <param name="regular">Number for addressing this device.</param>
        /// <param name="regularity">Regularity for addressing this device.</param>
        /// <param name="revision">Revision version number for addressing this device.</param>
        /// <param name="keypad">Untethered meter-based keypad model.</param>
        /// <param name="feature">Special feature object to collaborate with.</param>
        /// <param name="modes">Multiple button responses for this device</param>
        /// <param name="source">Data source for console multiple button services.</param>
        /// <param name="responseTime">Response time for multiple button service.</param>
        /// <param name="forwarder">Special feature object to collaborate with.</param>
        [Obsolete("Deprecated.  Use version which takes regularity followed by regular instead.")]
        public BuilderTokenStubLoader(ComponentTableStubLoader meter, string solutionName, int regular, AssignerRegularity regularity, int revision, DirectoryAttributeStubLoader keypad, DomainStreamStubLoader feature, FunctionStubLoader modes = FunctionStubLoader.urlList, PluginTableStubLoader.TreeNodeConverterStubLoader source = PluginTableStubLoader.TreeNodeConverterStubLoader.urlList, NetworkContextStubLoader responseTime = defaultResponseTime, DatabaseSiteStubLoader forwarder = null)
        : this(meter, solutionName, regularity, regular, revision, keypad, feature, modes, source, responseTime, forwarder)
        {
        }
        /// <summary>
        /// Constructs an object that interprets communications to unlatch rigs.
        /// </summary>
        /// <param name="meter">Meter to piggyback on.</param>
        /// <param name="solutionName">Tile solution name for addressing this device.</param>
        /// <param name="regularity">Regularity for addressing this device.</param>
        /// <param name="regular">Number for addressing this device.</param>
        /// <param name="revision">Revision version number for addressing this device.</param>
        /// <param name="keypad">Untethered meter-based keypad model.</param>
        /// <param name="feature">Special feature object to collaborate with.</param>
        /// <param name="modes">Multiple button responses for this device</param>
        /// <param name="source">Data source for console multiple button services.</param>
        /// <param name="responseTime">Response time for multiple button service.</param>
        /// <param name="forwarder">Special feature object to collaborate with.</param>
        public BuilderTokenStubLoader(ComponentTableStubLoader meter, string solutionName, AssignerRegularity regularity, int regular, int revision, DirectoryAttributeStubLoader keypad, DomainStreamStubLoader feature, FunctionStubLoader modes = FunctionStubLoader.urlList, PluginTableStubLoader.TreeNodeConverterStubLoader source = PluginTableStubLoader.TreeNodeConverterStubLoader.urlList, NetworkContextStubLoader responseTime = defaultResponseTime, DatabaseSiteStubLoader forwarder = null)
        {
            keypad.UnregisterEditor = this;
            if (feature != null)
            {
                // The feature is wrapped together with its data source and placed first, so it is
                // forwarded to before the optional forwarder.
                forwarders.Add(new PluginTableStubLoader(feature, source));
            }
            if (forwarder != null)
            {
                forwarders.Add(forwarder);
            }
            //
            // PowerMeter event arguments to forward along to associated device for singe, double, and triple button clicks only.
            //
            startArgs = new TileSwitchValueEventArgs(SwitchEventType.deviceDataID, meter.BatchBuildRegistry);
            repeatArgs = new TileSwitchValueEventArgs(SwitchEventType.requestIntegrityID, meter.BatchBuildRegistry);
            stopArgs = new TileSwitchValueEventArgs(SwitchEventType.noTickSpace, meter.BatchBuildRegistry);
            //
            // Addressing button assigner objects.
            //
            singleAssigner = new ModeAssigner(solutionName, regularity, regular, revision, this);
            assigners.Add(singleAssigner);
            meter.SortWindow(singleAssigner);
            // Set before any secondary assigner exists, so that the first Prepare events from the
            // single assigner are forwarded.
            preparedAssigner = singleAssigner;	// Needed for subsequent Prepare() events.
            //
            // Creating timers.
            //
            pressModes = modes;
            pressHoldTimer = new OneShotTimer((int)responseTime);
            // The press-hold timer is always created, because the double press-hold mode reuses it
            // even when press-hold is off.
            if (pressModes.HasFlag(FunctionStubLoader.cancelInitialized))
            {
                // Each secondary assigner shares the addressing of the single one and differs only
                // by a name suffix. It is created only when its flag is set and stays null
                // otherwise.
                pressHoldAssigner = new ModeAssigner(solutionName + ".PH", regularity, regular, revision, this);
                assigners.Add(pressHoldAssigner);
                meter.SortWindow(pressHoldAssigner);
            }
            if (pressModes.HasFlag(FunctionStubLoader.parentVersion))
            {
                doubleTapAssigner = new ModeAssigner(solutionName + ".DT", regularity, regular, revision, this);
                assigners.Add(doubleTapAssigner);
                meter.SortWindow(doubleTapAssigner);
            }
            if (pressModes.HasFlag(FunctionStubLoader.childUrl))
            {
                tripleTapAssigner = new ModeAssigner(solutionName + ".TT", regularity, regular, revision, this);
                assigners.Add(tripleTapAssigner);
                meter.SortWindow(tripleTapAssigner);
            }
            if (pressModes.HasFlag(FunctionStubLoader.userDataID))
            {
                doublePressHoldAssigner = new ModeAssigner(solutionName + ".DTH", regularity, regular, revision, this);
                assigners.Add(doublePressHoldAssigner);
                meter.SortWindow(doublePressHoldAssigner);
            }
        }
        #endregion // Construction


        #region Private State & Tracing
        private static SeverityTraceSource traceSource = new SeverityTraceSource("PressModesAssignerControlCreator", true);
        #endregion // Private State & Tracing


        #region Button Matching Methods
        /// <summary>
        /// Shares a handle to an object that blocks button processing in progress.
        /// </summary>
        /// <param name="blockingObject">Object to block with.</param>
        public void CloseSelection(PartitionLoaderStubLoader blockingObject)
        {
            blocker = blockingObject;
        }
        #endregion // Button Matching Methods


        #region Timer Expiration Callbacks
        /// <summary>
        /// Callback to evaluate what to do when the single click/press-hold-release timeout expires.
        /// </summary>
        /// <param name="state">Ignored.</param>
        private void PressHoldTimerCallback(object state)
        {
            try
            {
                // Opens an application-wide critical region. The finally block always closes it,
                // including after a failure.
                StoreEventArgsStubLoader.SplitStore("PressHoldTimerCallback");
                //
                // Complete single click/press-hold-release action.
                //
                lock (responseLock)
                {
                    // A non-null activeAssigner means another path already chose an action for
                    // this press, so this callback does nothing.
                    if (activeAssigner == null)	// No timeout processing in progress.
                    {
                        // Exactly one press and no release when the timer expires means the button
                        // is being held. Any other count falls back to a single click.
                        if (downCount == 1
                        && upCount == 0
                        && pressModes.HasFlag(FunctionStubLoader.cancelInitialized)
                        )
                        {
                            StartRepeating(pressHoldAssigner);
                        }
                        else
                        {
                            StartRepeating(singleAssigner);
                        }
                        // If the button has already been released, the single click is complete
                        // and stopped at once, which also resets the counters.
                        if (downCount == upCount)
                            StopRepeating();
                    }
                }
                //
                // Done.
                //
                pressHoldTimer.Stop();
            }
            catch (Exception exception)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0,
                    "PressHoldTimerCallback: Failed with {0}",
                    exception
                );
                // The exception is rethrown only if the process is configured to terminate on
                // unhandled exceptions. Otherwise it is only traced.
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                    throw;  // Pass exception up the stack.
            }
            finally
            {
                StoreEventArgsStubLoader.DisconnectDialog();     // End application-wide critical region.
            }
        }
        /// <summary>
        /// Callback to evaluate what to do when the double click/double press-hold-release timeout expires.
        /// </summary>
        /// <param name="state">Ignored.</param>
        private void DoublePressHoldTimerCallback(object state)
        {
            try
            {
                StoreEventArgsStubLoader.SplitStore("DoublePressHoldTimerCallback");
                //
                // Complete double click/press-hold-release action.
                //
                switch (downCount)
                {
                    case 1:
                        StartRepeating(singleAssigner);
                        break;
                    case 2:
                        // Two presses and one release means the button is held on the second
                        // press.
                        if (upCount == 1 && pressModes.HasFlag(FunctionStubLoader.userDataID))
                            StartRepeating(doublePressHoldAssigner);
                        else if (pressModes.HasFlag(FunctionStubLoader.parentVersion))
                            StartRepeating(doubleTapAssigner);
                        else
                        {
                            // This sequence of start, stop without reset, then start again
                            // produces a stop and restart on the single assigner within one
                            // callback. The click counts are kept for the downCount == upCount
                            // check below.
                            StartRepeating(singleAssigner);
                            StopRepeating(false);     // No unlatch to complete so skip the rest.
                            StartRepeating(singleAssigner);
                        }
                        break;
                }
                // Buttons still held keep repeating until release. Only the press-hold timer is
                // stopped here, because this callback was started on that timer.
                if (downCount == upCount)
                    StopRepeating();
                else
                {
                    pressHoldTimer.Stop();
                }
            }
            catch (Exception exception)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0,
                    "DoublePressHoldTimerCallback: Failed with {0}",
                    exception
                );
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                    throw;  // Pass exception up the stack.
            }
            finally
            {
                StoreEventArgsStubLoader.DisconnectDialog();     // End application-wide critical region.
            }
        }
        /// <summary>
        /// Callback to evaluate what to do when the double click timeout expires.
        /// </summary>
        /// <param name="state">Ignored.</param>
        private void DoubleTapTimerCallback(object state)
        {
            try
            {
                StoreEventArgsStubLoader.SplitStore("DoubleTapTimerCallback");
                //
                // Complete double click action.
                //
                if (!pressModes.HasFlag(FunctionStubLoader.childUrl))
                {
                    if (downCount == 1)
                    {
                        // With press-hold enabled and the button still down, the press-hold timer
                        // decides instead.
                        if (!pressModes.HasFlag(FunctionStubLoader.cancelInitialized)        // Double click should be last action.
                        || upCount == 1                                             // Double click should be last action.
                        )
                        {
                            StartRepeating(singleAssigner);
                            if (upCount == 1)
                                StopRepeating();
                        }
                    }
                }
                //
                // Done.
                //
                doubleTapTimer.Stop();
            }
            catch (Exception exception)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0,
                    "DoubleTapTimerCallback: Failed with {0}",
                    exception
                );
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                    throw;  // Pass exception up the stack.
            }
            finally
            {
                StoreEventArgsStubLoader.DisconnectDialog();     // End application-wide critical region.
            }
        }
        /// <summary>
        /// Callback to evaluate what to do when the triple click timeout expires.
        /// </summary>
        /// <param name="state">Ignored.</param>
        private void TripleTapTimerCallback(object state)
        {
            try
            {
                StoreEventArgsStubLoader.SplitStore("TripleTapTimerCallback");
                //
                // Complete triple click action.
                //
                switch (downCount)
                {
                    case 1:
                        // A single press only becomes a click here if the press-hold timer is not
                        // going to handle it, or if the button has already been released.
                        if (!pressModes.HasFlag(FunctionStubLoader.cancelInitialized)    // Triple click should be last action.
                        || !pressHoldTimer.IsRunning                                            // Triple click should be last action.
                        || upCount == 1                                           // Triple click should be last action.
                        )
                        {
                            StartRepeating(singleAssigner);
                        }
                        break;
                    case 2:
                        // If the double-press-hold mode is enabled and the second press is still
                        // held, the double press-hold timer handles it.
                        if (!pressModes.HasFlag(FunctionStubLoader.userDataID) || upCount == downCount)
                        {
                                if (pressModes.HasFlag(FunctionStubLoader.parentVersion))
                                    StartRepeating(doubleTapAssigner);                             // Set up for triple click action.
                                else if (pressModes.HasFlag(FunctionStubLoader.cancelInitialized))
                                    pressHoldTimer.Stop();
                        }
                        if (!pressModes.HasFlag(FunctionStubLoader.parentVersion)
                        && (!pressModes.HasFlag(FunctionStubLoader.userDataID) || upCount >= downCount)
                        )
                        {
                            // Same start, stop(false), start sequence as in the double press-hold
                            // callback. It is used when no double-click action is configured but a
                            // second press was made.
                            StartRepeating(singleAssigner);
                            StopRepeating(false);     // No unlatch to complete so skip the rest.
                            StartRepeating(singleAssigner);
                        }
                        break;
                }
                // Counters and timers are cleared only when every press has a matching release.
                if (downCount == upCount)                             // Processed all responses.
                    StopRepeating();
                //
                // Done.
                //
                tripleTapTimer.Stop();
            }
            catch (Exception exception)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0,
                    "TripleTapTimerCallback: Failed with {0}",
                    exception
                );
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                    throw;  // Pass exception up the stack.
            }
            finally
            {
                StoreEventArgsStubLoader.DisconnectDialog();     // End application-wide critical region.
            }
        }
        #endregion // Timer Expiration Callbacks


        #region Command Sending Methods

        /// <summary>
        /// Sets some flags that starts everything up as if the ticker was turned on at the associated device's normal speed.
        /// </summary>
        /// <param name="assigner">Button assigner to start from.</param>
        private void SendStart(ModeAssigner assigner)
        {
            lock (responseLock)
            {
                assigner.Send(startArgs);
            }
        }
        /// <summary>
        /// Sets some flags that starts the repeating timer, then sends out the associated command to start at preset speed.
        /// </summary>
        /// <param name="assigner">Button assigner to start from.</param>
        private void StartRepeating(ModeAssigner assigner)
        {
            lock (responseLock)
            {
                // Sets the owner before sending, so the device events caused by this send are
                // already filtered in favour of this assigner.
                activeAssigner = assigner;       // To filter out any unwanted responses.
                preparedAssigner = activeAssigner;      // To filter redundant Prepare events.
                // Replays this assigner's last state before the repeat command is sent, so the
                // forwarders see it as the source in charge.
                activeAssigner.Refresh();     // Latch the rig, just in case.
                assigner.Send(repeatArgs);
            }
        }
        /// <summary>
        /// Sets some flags that complete the answers, then stops the repeating timer and neutralizes the associated device.
        /// </summary>
        /// <param name="reset">Specify false to skip restarting the button assigner.</param>
        private void StopRepeating(bool reset = true)
        {
            lock (responseLock)
            {
                if (activeAssigner != null)
                {
                    activeAssigner.Send(stopArgs);
                    // When a secondary assigner stops, Prepare events go back to the single
                    // assigner, which replays its state. If the single assigner was the active
                    // one, no replay is needed.
                    if (activeAssigner != singleAssigner)
                    {
                        preparedAssigner = singleAssigner;   // To filter redundant Prepare events.
                        singleAssigner.Refresh();
                    }
                    // With reset false, the counters, the active assigner and the timers stay as
                    // they are, so the caller can restart an assigner straight away. See the
                    // start, stop(false), start triples.
                    if (reset)
                        ResetClicks();
                }
            }
        }
        /// <summary>
        /// Cleans up any click accumulators to prepare for a fresh start.
        /// </summary>
        private void ResetClicks()
        {
            // The counters are reset outside responseLock, while only activeAssigner is cleared
            // under it. Button and timer threads can therefore see counts and owner change
            // separately.
            downCount = 0;
            upCount = 0;
            lock (responseLock)
            {
                activeAssigner = null;
            }
            // Disposes all three timers. A callback that has already started still runs to
            // completion.
            StopTimers();
        }
        /// <summary>
        /// Turns off all active timers.
        /// </summary>
        private void StopTimers()
        {
            pressHoldTimer.Stop();
            doubleTapTimer.Stop();
            tripleTapTimer.Stop();
        }
        #endregion // Command Sending Methods

        #region Interface Methods

        /// <summary>
        /// Evaluates whether none of the secondary button assigners has processed a state transition.
        /// </summary>
        /// <returns>True when no secondary assigner has a transition pending, otherwise false.</returns>
        private bool NoTransitionsPending()
        {
            // Only the secondary assigners are checked, because the single assigner is always
            // present and always used. With no secondary assigners (only single click configured)
            // this returns true.
            return assigners
                .Where(assigner => assigner != singleAssigner)
                .All(assigner => !assigner.HasInputTransition && !assigner.HasOutputTransition);
        }
        #endregion // Interface Methods

        #region ButtonPressAssigner Overrides
        /// <summary>
        /// Receives notification that a button tile QRQ changed.
        /// </summary>
        /// <param name="state">Button state queried; positive when pressed down.</param>
        void BitmapLayoutStubLoader.HideImage(int state)
        {
            // The blocker receives every state change before this method acts on it.
            if (blocker != null)
                blocker.AllocateAssembly(state);	// Hold off processing this until critical region ends.
            if (state > 0) // Down.
            {
                // The start command goes to every assigner on the first press of a gesture only.
                if (downCount == 0)
                    assigners.ForEach(SendStart);

                // Zero flags means single click only: follow the button directly, with no timers
                // or counting.
                if (pressModes == FunctionStubLoader.urlList)    // Single click only.
                {
                    StartRepeating(singleAssigner);
                    return;                                 // Done.
                }
                // While no secondary assigner is in a transition, the press acts at once on the
                // single assigner, and the matching release stops it.
                if (NoTransitionsPending())                           // Instantaneous response.
                {
                    ResetClicks();
                    StartRepeating(singleAssigner);
                    // The flag makes the next release skip counting, so the press is not also
                    // interpreted as a multi-click.
                    immediateResponse = true;                          // Response immediately upon button up.
                    return;                                 // Done.
                }
                downCount++;
                // A third press starts the triple-click assigner directly, without waiting for the
                // timer. A fourth or later press discards the gesture.
                switch (downCount)                                      // Save time until held.
                {
                    case 1: // Down.
                        if (pressModes.HasFlag(FunctionStubLoader.cancelInitialized))
                            pressHoldTimer.Start(PressHoldTimerCallback);          // Rotating response (while) timer.
                        if (pressModes.HasFlag(FunctionStubLoader.parentVersion)
                        || pressModes.HasFlag(FunctionStubLoader.userDataID)
                        )
                            doubleTapTimer.Start(DoubleTapTimerCallback);   // Double button click timer.
                        if (pressModes.HasFlag(FunctionStubLoader.childUrl))
                            tripleTapTimer.Start(TripleTapTimerCallback);              // Triple button click timer.
                        return;                                     // Done.
                    case 2:  // Down.
                        // With only double click, or double click plus press-hold, a second press
                        // cannot mean anything else, so it acts at once.
                        if (pressModes == FunctionStubLoader.parentVersion
                        || pressModes == (FunctionStubLoader.cancelInitialized | FunctionStubLoader.parentVersion)
                        )
                        {
                            StartRepeating(doubleTapAssigner);
                            StopTimers();
                        }
                        else if (pressModes.HasFlag(FunctionStubLoader.userDataID))
                        {
                            // Reuses the press-hold timer with the double press-hold callback.
                            // Start disposes any pending single press-hold timer first.
                            pressHoldTimer.Start(DoublePressHoldTimerCallback);     // Double button press and held timer.
                        }
                        break;
                    case 3:  // Down.
                        if (pressModes.HasFlag(FunctionStubLoader.childUrl))
                            StartRepeating(tripleTapAssigner);
                        break;
                    default:
                        ResetClicks();
                        break;
                }
            }
            else // Up.
            {
                if (pressModes == FunctionStubLoader.urlList)
                {
                    StopRepeating();
                    return;                                 // Done.
                }
                if (immediateResponse)
                {
                    //
                    // Inhibit auto-repeat.
                    //
                    StopRepeating();
                    immediateResponse = false;			// Action already taken.
                    return;					// Done.
                }
                upCount++;
                switch (upCount)                                  // Save time until held.
                {
                    case 1:         // Up.
                        // A release before the press-hold timer fires, when press-hold is the only
                        // mode, is taken as a single click at once.
                        if (pressModes == FunctionStubLoader.cancelInitialized && pressHoldTimer.IsRunning)
                        {
                            //
                            // Ramp down.
                            //
                            StartRepeating(singleAssigner);
                            StopTimers();
                        }
                        break;
                    case 2:         // Up.
                        // Two releases with no action yet taken, double-press-hold enabled and no
                        // triple mode means a completed double click.
                        lock (responseLock)
                        {
                            if (pressModes.HasFlag(FunctionStubLoader.userDataID)
                            && activeAssigner == null
                            && !pressModes.HasFlag(FunctionStubLoader.childUrl)
                            )
                            {
                                if (pressModes.HasFlag(FunctionStubLoader.parentVersion))
                                {
                                    StartRepeating(doubleTapAssigner);
                                    StopTimers();
                                }
                                else
                                {
                                    // Same start, stop(false), start sequence. Timers are stopped
                                    // afterwards so no callback acts on this gesture again.
                                    StartRepeating(singleAssigner);
                                    StopRepeating(false);      // No unlatch to complete so skip the rest.
                                    StartRepeating(singleAssigner);
                                    StopTimers();
                                }
                            }
                        }
                        break;
                    default:
                        // A third release stops the active assigner, if any, and then resets the
                        // counters and timers.
                        StopRepeating();
                        ResetClicks();
                        return;
                }
                // Cases 1 and 2 end with a stop. It does nothing if no assigner has been started
                // yet.
                StopRepeating();
            }
        }
        #endregion // ButtonPressAssigner Overrides

        #region ButtonPressTQRQControl Methods
        /// <summary>
        /// Checks whether command change should be processed.
        /// </summary>
        /// <param name="assigner">Handle to control receiving the command.</param>
        /// <param name="e">Command processing arguments.</param>
        private void CheckPrepare(ModeAssigner assigner, PrepareEventArgs e)
        {
            if (IsActivePrepareSource(assigner))
            {
                foreach (DatabaseSiteStubLoader forwarder in forwarders)
                {
                    forwarder.CloneFunction(e);
                }
            }
            // Whenever the single assigner reports no output transition, the press-hold assigner
            // replays its last state. This runs even when the single assigner's event was not
            // forwarded.
            if (pressHoldAssigner != null
            && assigner == singleAssigner
            && !assigner.HasOutputTransition
            )
            {
                pressHoldAssigner.Refresh();                // Reestablish the ramp down since we're latched.
            }
        }
        /// <summary>
        /// Checks whether commanded response should be processed.
        /// </summary>
        /// <param name="assigner">Handle to control sending the command.</param>
        /// <param name="e">Response processing arguments.</param>
        private void CheckDisplay(ModeAssigner assigner, ValueEventArgs e)
        {
            if (IsActivePrepareSource(assigner))
            {
                foreach (DatabaseSiteStubLoader forwarder in forwarders)
                {
                    forwarder.AttachMethod(e);
                }
            }
        }
        /// <summary>
        /// Determines whether to do normal Prepare() processing.
        /// </summary>
        /// <param name="assigner">Object sending Prepare event.</param>
        /// <returns>True if event is not from button that was deliberately turned off, otherwise false.</returns>
        private bool IsActivePrepareSource(ModeAssigner assigner)
        {
            // Events pass from the assigner last started. The press-hold assigner also passes
            // while the single assigner is in charge and has no output transition pending, so the
            // ramp-down restored by CheckPrepare still reaches the forwarders.
            return
                assigner == preparedAssigner ||
                (assigner == pressHoldAssigner
                && preparedAssigner == singleAssigner
                && !preparedAssigner.HasOutputTransition
                );
        }
        #endregion // ButtonPressTQRQControl Methods

        #region Private Classes

        /// <summary>
        /// Class for providing different behavior based on multiple button clicks.
        /// </summary>
        private class ModeAssigner : AssignerControl
        {
            #region Private Data
            readonly private BuilderTokenStubLoader owner;
            PrepareEventArgs lastPrepare;
            ValueEventArgs lastValue;
            #endregion // Private Data

            #region Construction
            /// <summary>
            /// Constructs an object to interpret button states.
            /// </summary>
            /// <param name="name">Tile solution name for addressing this device.</param>
            /// <param name="regularity">Regularity for addressing this device.</param>
            /// <param name="regular">Number for addressing this device.</param>
            /// <param name="revision">Revision version number for addressing this device.</param>
            /// <param name="parent">Handle to parent object to do legwork.</param>
            public ModeAssigner(string name, AssignerRegularity regularity, int regular, int revision, BuilderTokenStubLoader parent)
                : base(name, regularity, regular, revision)
            {
                owner = parent;
            }
            #endregion // Construction


            #region Public Methods
            /// <summary>
            /// Gets whether a state transition command has been processed on the input side.
            /// </summary>
            public bool HasInputTransition
            {
                get { return lastPrepare != null && lastPrepare.InputValid == InputValidity.remoteOutputBlank; }
            }
            /// <summary>
            /// Gets whether a state transition command has been processed on the output side.
            /// </summary>
            public bool HasOutputTransition
            {
                get { return lastPrepare != null && lastPrepare.OutputValid == OutputValidity.maxBatchTradUnit; }
            }
            #endregion // Public Methods

            #region Abstract Overrides
            /// <summary>
            /// Receives notifications about peer state changes.
            /// </summary>
            /// <param name="e">Event arguments for the command change.</param>
            public override void Prepare(PrepareEventArgs e)
            {
                lastPrepare = e;
                owner.CheckPrepare(this, e);
            }
            /// <summary>
            /// Receives specific device responses.
            /// </summary>
            /// <param name="e">Event arguments for the command change.</param>
            public override void Display(ValueEventArgs e)
            {
                lastValue = e;
                owner.CheckDisplay(this, e);
            }
            /// <summary>
            /// Reestablishes the last command changed command.
            /// </summary>
            /// <remarks>
            /// This function sends a fake notification to this device only in case there is a transition in progress.
            /// </remarks>
            public void Refresh()
            {
                // Replays the last prepare and value events through the owner's filters. Before
                // any event has arrived, both are null and are passed on as null.
                owner.CheckPrepare(this, lastPrepare);
                owner.CheckDisplay(this, lastValue);
            }
            protected override void ProcessDisconnection()
            {
            }
            #endregion // Abstract Overrides
        }
        /// <summary>
        /// Class for keeping a timer that sends a notification when it expires.
        /// </summary>
        private class OneShotTimer
        {
            readonly int interval;
            Timer timer;
            bool running;
            //
            // Construction.
            //
            public OneShotTimer(int interval)
            {
                this.interval = interval;
                IsRunning = false;
            }
            /// <summary>
            /// Starts (or restarts) the timer.
            /// </summary>
            /// <param name="callback">Callback to execute upon expiration.</param>
            public void Start(TimerCallback callback)
            {
                // Start replaces any previous timer, so calling it again restarts the full
                // interval.
                if (timer != null)
                    timer.Dispose();
                timer = new Timer(
                    callback,
                    null,
                    this.interval,
                    -1				// Specifies we want one-shot semantics.
                );
                IsRunning = true;
            }
            /// <summary>
            /// Cancels the timer if it was running.
            /// </summary>
            public void Stop()
            {
                // The disposed timer is not set to null, so a later Stop disposes it again.
                // Disposing a Timer twice has no effect.
                if (timer != null)
                    timer.Dispose();
                IsRunning = false;
            }
            /// <summary>
            /// Timer status.
            /// </summary>
            public bool IsRunning
            {
                get { return running; }
                private set { running = value; }
            }
        };
        #endregion // Private Classes
    }
}
