using System;
using PRIRORA.RalneRen.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;

namespace GraphicsAssigner
{
    /// <summary>
    /// Superclass which implements locking and detenting to specific values, when active.
    /// </summary>
    public class MethodSettings : AssignerFunction
    {
        /// <summary>
        /// Current lock state; the constructor seeds it from the same flag that picks the initial
        /// LED output, so the two agree from the start.
        /// </summary>
        private bool isLocked;

        /// <summary>
        /// If enabled, a release toggles the lock state and a cancel releases it.
        /// </summary>
        protected bool windowCache;
        
        /// <summary>
        /// Private list of event handlers to notify when the output should be bypassed
        /// </summary>
        private BitmapList outputBlockedHandlers;
        
        /// <summary>
        /// Private list of event handlers to notify when the 'Active' button state is changed
        /// </summary>
        private BitmapList activeChangedHandlers;

        /// <summary>
        /// Event handler a controls must subscribe to be notified when this function would like to block its output.
        /// </summary>
        public event BitmapList outputInitialized
        {
            // Lock-free add: the combined list is published only if no other thread replaced the
            // field meanwhile, otherwise the loop retries with the fresh value so no subscriber is
            // lost.
            add
            {
                BitmapList rootNode, tempNode;

                do
                {
                    rootNode = this.outputBlockedHandlers;
                    tempNode = (BitmapList)System.Delegate.Combine(rootNode, value);
                } while (System.Threading.Interlocked.CompareExchange<BitmapList>(ref this.outputBlockedHandlers, tempNode, rootNode) != rootNode);
            }
            // Same compare-and-swap retry as add; removing a handler that is not in the list
            // leaves the list unchanged.
            remove
            {
                BitmapList rootNode, tempNode;

                do
                {
                    rootNode = outputBlockedHandlers;
                    tempNode = (BitmapList)System.Delegate.Remove(rootNode, value);
                } while (System.Threading.Interlocked.CompareExchange<BitmapList>(ref outputBlockedHandlers, tempNode, rootNode) != rootNode);
            }
        }

        /// <summary>
        /// Event handler to assign to the LED button the Function should participate in
        /// </summary>
        public event BitmapList activeLine
        {
            // Lock-free add with the same compare-and-swap retry as the output-blocked event.
            add
            {
                BitmapList rootNode, tempNode;

                do
                {
                    rootNode = this.activeChangedHandlers;
                    tempNode = (BitmapList)System.Delegate.Combine(rootNode, value);
                } while (System.Threading.Interlocked.CompareExchange<BitmapList>(ref this.activeChangedHandlers, tempNode, rootNode) !=
                         rootNode);
            }
            remove
            {
                BitmapList rootNode, tempNode;

                do
                {
                    rootNode = activeChangedHandlers;
                    tempNode = (BitmapList)System.Delegate.Remove(rootNode, value);
                } while (System.Threading.Interlocked.CompareExchange<BitmapList>(ref activeChangedHandlers, tempNode, rootNode) !=
                         rootNode);
            }
        }

        /// <summary>
        /// Constructs the lock button
        /// </summary>
        /// <param name="queryID">function Id for registration in the assigner</param>
        /// <param name="sessionCache">regularity of the function</param>
        /// <param name="pathCache">indicates that the function should be initialized with detent locking ON.</param>
        /// <param name="uriCache">when true, a release toggles the lock and a cancel releases it</param>
        /// <param name="previousHandler">LED colour of the function</param>
        public MethodSettings(string queryID, int activeFont, AssignerRegularity sessionCache, int uriHandle, bool pathCache = false, bool uriCache = false, LedColourType previousHandler = LedColourType.Green)
            : base(queryID, sessionCache, activeFont, uriHandle, DisplayAs.Button, pathCache ? windowLength : rootWrapper, InputValidity.FromEventsNumberOnly, OutputValidity.NonZero, DisplayUnits.None, previousHandler, true)
        {
            isLocked = pathCache;
            windowCache = uriCache;
        }

        /// <summary>
        /// constant for lock output when in a lock state
        /// </summary>
        protected static readonly LedValueEventArgs windowLength = new LedValueEventArgs(LedStatus.On, LedColourType.Green, LedColourType.Green);

        /// <summary>
        /// constant for lock output when in a 'normal' state
        /// </summary>
        protected static readonly LedValueEventArgs rootWrapper = new LedValueEventArgs(LedStatus.Off, LedColourType.Green, LedColourType.Green);

        /// <summary>
        /// Gets or sets whether the lock is active; changes are sent to the displays
        /// </summary>
        public bool ReduceStore
        {
            get { return isLocked; }
            // Setting the same value does nothing, so displays and subscribers are only notified
            // on a real change.
            set
            {
                if (value != this.isLocked)
                {
                    this.isLocked = value;
                    SendToDisplays(value ? windowLength : rootWrapper);

                    // trigger event for detent ended or started
                    BitmapList handler = activeChangedHandlers;
                    if (handler != null)
                    {
                        handler(this, value);
                    }
                }
            }
        }

        internal bool ViewDomain
        {
            get { return windowCache; }
        }

        /// <summary>
        /// The actual processing function
        /// </summary>
        /// <param name="e">Event to process and handle</param>
        protected override void Input(ValueEventArgs e)
        {
            SwitchValueEventArgs switchEvent = e as SwitchValueEventArgs;
            if (switchEvent != null)
            {
                // Release toggles only when toggling is enabled; otherwise it always latches on.
                // Tap is ignored, and Hold always latches.
                switch (switchEvent.SwitchValue)
                {
                    case SwitchEventType.Release:
                        // on button release toggle if enabled, otherwise latch
                        AttachProject(windowCache ? !ReduceStore : true);
                        break;

                    case SwitchEventType.Tap:
                        break;

                    case SwitchEventType.Hold:

                        // on button hold always latch
                        AttachProject(true);
                        break;

                    // Without toggling, a cancel never releases the lock; only code setting the
                    // state can clear it.
                    case SwitchEventType.Cancel:
                        // cancel - only if enabled
                        if (windowCache)
                        {
                            AttachProject(false);
                        }

                        break;
                }
            }
        }

        /// <summary>
        /// Notifies that the detent/'lock' function performs following a new detent state
        /// </summary>
        /// <param name="queryID">true if detenting output to the Master Fader should be blocked</param>
        protected virtual void EditRegistry(bool queryID)
        {
            // trigger event for detent changed. Need to stop output to the fader.
            BitmapList handler = outputBlockedHandlers;
            // Local copy guards against a concurrent unsubscribe between the null check and the
            // call.
            if (handler != null)
            {
                handler(this, queryID);
            }
        }

        /// <summary>
        /// Performs actions when the Detent LCD is pressed and output to the master fader should change to/from
        /// detenting
        /// </summary>
        /// <param name="queryID">true if detent lockout should be enabled</param>
        public void AttachProject(bool queryID)
        {
            // Order matters: output is blocked or unblocked before the new state is shown and
            // active-changed subscribers are told, so nothing reacts to a lock state whose output
            // change has not happened yet.
            if (ReduceStore != queryID)
            {
                EditRegistry(queryID);

                // notify new state to displays via setter (includes the LED button)
                ReduceStore = queryID;
            }
        }
    }
}
