using System.Threading;
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.DisplayUtils;
using PRIRORA.DisplayUtils.Laws;

namespace USBTiles
{
    /// <summary>
    /// Implements a double fader class.
    /// </summary>
    public class VectorServicePaneSite : AssignerControl
    {
        /// <summary>Constructor.</summary>
        /// <param name="assignerName">Assigner name.</param>
        /// <param name="assignerType">Assigner type.</param>
        /// <param name="assignerIndex">Assigner index.</param>
        /// <param name="assignerTile">Tile on which the assigner sits.</param>
        /// <param name="faderControl">Fader control that shows the position.</param>
        /// <param name="statusComponent">Status LED component.</param>
        /// <param name="faderValueDisplays">Collection of fader value displays.</param>
        public VectorServicePaneSite(string assignerName, AssignerRegularity assignerType,
            int assignerIndex, int assignerTile, ConnectionHelperPaneSite faderControl, ComponentQueuePaneSite statusComponent = null,
            List<SelectionInfoPaneSite> faderValueDisplays = null)
            : base(assignerName, assignerType, assignerIndex, assignerTile)
        {
            // The status output only exists when a status component is supplied, so every later
            // use checks it for null.
            if (statusComponent != null)
            {
                this.statusOutput
                     = new DatabaseListPaneSite(statusComponent, DatabaseListPaneSite.ServerStreamPaneSite.childHandler);
            }

            this.faderControl = faderControl;
            // The fader control is pointed back at this object; faderControl must not be null here
            // or construction throws.
            this.faderControl.DisconnectBookmark = this;
            this.faderValueDisplays = faderValueDisplays;
            this.displayStringGenerator = new ValueDisplayStringGenerator(this);

            // Timers are created without a due time, so neither fires until Change is called.
            this.sendThrottleTimer = new Timer(new TimerCallback(this.OnSendThrottleTimerElapsed));
            this.hideTimer = new Timer(new TimerCallback(this.OnHideTimerElapsed));

            // A background thread so it never keeps the process alive; it renders displays off the
            // caller's thread because Display holds the value lock.
            var updateListThread = new Thread(this.UpdateFaderValueDisplays)
                                       {
                IsBackground = true,
                Name =
                    "Fader Position LCD Display Update Thread",
                Priority =
                    ThreadPriority.
                BelowNormal
                                       };
            updateListThread.Start();
            // Utils.ControlProviderPaneSite.DisconnectServer receives the new thread right after
            // it starts.
            Utils.ControlProviderPaneSite.DisconnectServer(updateListThread);
        }

        /// <summary>Destructor.</summary>
        ~VectorServicePaneSite()
        {
            // Finalizer releases the timers; null checks let it run on a partly built object.
            if (this.sendThrottleTimer != null)
            {
                this.sendThrottleTimer.Dispose();
                this.sendThrottleTimer = null;
            }

            if (this.hideTimer != null)
            {
                this.hideTimer.Dispose();
                this.hideTimer = null;
            }
        }

        #region private parameters

        /// <summary>Period in milliseconds during which sent values are throttled.</summary>
        private const int SendThrottlePeriod = 500;

        /// <summary>Delay in milliseconds before the LCD update properties are disabled.</summary>
        private const int HideDelayPeriod = 500;

        /// <summary>Used to tell the update thread to update the fader value displays.</summary>
        private readonly AutoResetEvent faderValuesUpdate = new AutoResetEvent(false);

        /// <summary>Locks the fader value.</summary>
        private readonly object valueLock = new object();

        /// <summary>The fader control that shows the position.</summary>
        private readonly ConnectionHelperPaneSite faderControl;

        /// <summary>The list of fader value displays.</summary>
        private readonly List<SelectionInfoPaneSite> faderValueDisplays;

        /// <summary>Generates fader LED display strings.</summary>
        private readonly ValueDisplayStringGenerator displayStringGenerator;

        /// <summary>Timer to throttle how quickly we send values out.</summary>
        private Timer sendThrottleTimer;

        /// <summary>Timer to delay disabling the LCD update properties.</summary>
        private Timer hideTimer;

        /// <summary>Law used to convert control value into linear fader position.</summary>
        private ILaw law;

        /// <summary>Minimum travel stored when the control is prepared.</summary>
        private double travelMin;

        /// <summary>The value event args.</summary>
        private RealValueEventArgs currentValue;

        /// <summary>Flag indicating whether a change is pending.</summary>
        private bool changePending;

        /// <summary>Indicates whether the control is transmitting.</summary>
        private bool transmitting;

        /// <summary>Indicates whether a value change is pending.</summary>
        private bool valueChanging;

        /// <summary>Indicates whether the hide timer is running.</summary>
        private bool hidePending;

        /// <summary>Status LED output.</summary>
        private readonly DatabaseListPaneSite statusOutput;

        #endregion

        #region private static fields

        /// <summary>LED event used to put up a busy indicator.</summary>
        private static readonly LedValueEventArgs generatorHandle =
            new LedValueEventArgs(LedStatus.LedRedFlash1Hz, LedColourType.black, LedColourType.black);
        #endregion

        #region private methods


        /// <summary>Update function fro updating the fader value displays.</summary>
        private void UpdateFaderValueDisplays()
        {
            // The loop never exits; the thread ends only with the process because it is a
            // background thread.
            Utils.ControlProviderPaneSite.DisconnectServer();
            while (true)
            {
                // AutoResetEvent releases one pass per Set, so several Sets before a wait collapse
                // into a single refresh.
                this.faderValuesUpdate.WaitOne();
                // Reads currentValue and changePending without taking valueLock, so a refresh may
                // see a value newer than the one that signalled it.
                foreach (var faderValueDisplay in this.faderValueDisplays)
                {
                    faderValueDisplay.TestDockingPane(this.displayStringGenerator, this.currentValue, this.changePending);
                }
            }
        }

        #endregion
        /// <summary>
        /// Tells the object its database is ready.
        /// </summary>
        /// <param name="e">Event info describing why it was prepared.</param>
        public override void Prepare(PrepareEventArgs e)
        {
            // Put up the flashing red busy state each time the control is prepared.
            if (this.statusOutput != null)
            {
                this.statusOutput.RemoveProcess(e);
                this.statusOutput.EnablePlugin(generatorHandle);
            }

            var realConfig = e as RealPrepareEventArgs;

            // update our law based on any limit changes 
            if (realConfig != null)
            {
                // A fresh law is built on every prepare so limit changes take effect in both
                // conversion directions.
                this.law = LawBuilder.MakeMeALaw( realConfig,
                                                     ConnectionHelperPaneSite.nameHandle,
                                                     ConnectionHelperPaneSite.containerInstance);

                // remember our range after any manipulation
                this.travelMin = realConfig.TravelMin;

                if (this.faderValueDisplays != null)
                {
                    foreach (var faderValueDisplay in this.faderValueDisplays)
                    {
                        faderValueDisplay.GeneratePlugin(realConfig);
                    }
                }
            }
            else
            {
                // remove the law because we've got no real limits
                this.law = null;
            }

            // if events are valid then update the display properties
            if (e.InputValid != InputValidity.NoInput)
            {
                // With valid input the fader is first moved to control position 0 before the
                // displays are updated.
                this.faderControl.DisableBookmark(0);
                if (this.faderValueDisplays != null)
                {
                    foreach (var faderValueDisplay in this.faderValueDisplays)
                    {
                        faderValueDisplay.GeneratePlugin(e);
                    }
                }
            }
        }

        private double ConvertControlToValue(double controlValue)
        {
            // With no law every control position maps to the stored minimum travel.
            return (this.law != null ? this.law.ControlToFunction(controlValue) : this.travelMin);
        }

        /// <summary>
        /// Outgoing values are suppressed while another source is transmitting.
        /// </summary>
        public void BatchBuildActivator(int controlValue)
        {

            // if nothing pending then update the monitors and send the fader message
            if (!this.transmitting)
            {
                this.Send(new RealValueEventArgs(this.ConvertControlToValue(controlValue)));

                if (this.sendThrottleTimer != null)
                {
                    // changePending marks the displays as showing a locally moved value until the
                    // throttle timer clears it 500 ms later; each move restarts the one-shot
                    // timer.
                    this.changePending = true;
                    this.sendThrottleTimer.Change(SendThrottlePeriod, -1);
                }
            }
        }
        /// <summary>
        /// A disposed timer is nulled by the finalizer, so a late callback then does nothing.
        /// </summary>
        private void OnSendThrottleTimerElapsed(object state)
        {
            // update display properties if timer still active
            if (this.sendThrottleTimer != null)
            {
                this.changePending = false;
                if (this.faderValueDisplays != null && this.currentValue != null)
                {
                    this.faderValuesUpdate.Set();
                }
            }
        }

        private double ConvertValueToControl(double value)
        {
            // Without a law the fader position falls back to
            // ConnectionHelperPaneSite.containerInstance.
            return (this.law != null
                 ? this.law.FunctionToControl(value)
                 : ConnectionHelperPaneSite.containerInstance);
        }

        /// <summary>Called by external users to indicate that the fader value has changed.</summary>
        /// <param name="e">Event info.</param>
        public override void Display(ValueEventArgs e)
        {
            // valueLock serialises value updates, including the call made from the hide timer
            // thread.
            lock (this.valueLock)
            {
                var realValues = e as RealValueEventArgs;

                // convert the new value into a control for display
                if (realValues != null)
                {
                    // A clone is kept so the caller can reuse its event object without changing
                    // the stored value.
                    this.currentValue = (RealValueEventArgs)realValues.Clone();
                    // The converted position is truncated to int, not rounded.
                    this.faderControl.DisableBookmark((int)this.ConvertValueToControl(this.currentValue.RealValue));

                    // update the display properties
                    if (this.faderValueDisplays != null)
                    {
                        this.faderValuesUpdate.Set();
                    }
                }
            }
        }

        /// <summary>External users call this to tell the control it's transmitting.</summary>
        protected override void ProcessDisconnection()
        {
            // only update our transmitting flag if we're actually changing state
            if (this.valueChanging)
            {
                // Transmitting is only entered while a value change is in progress.
                this.transmitting = true;
            }
        }
        #region public methods

        /// <summary>Sets whether a value change is pending.</summary>
        public void ClearDatabase(bool changing)
        {
            // update our flag
            this.valueChanging = changing;

            // if a value change is pending then update the display properties
            if (changing && this.faderValueDisplays != null && this.currentValue != null)
            {
                // Refresh only once a value has been received; currentValue stays null until then.
                this.faderValuesUpdate.Set();
            }

            // only bother going any further if we're transmitting
            if (this.transmitting)
            {
                if (changing)
                {
                    // cancel our hide timer if the value changes again
                    // and we're displaying the value
                    this.hidePending = false;
                    // Stop the one-shot hide timer while the value keeps changing.
                    this.hideTimer.Change(-1, -1);
                }
                else
                {
                    // restart the timer for the period delay
                    this.hidePending = true;
                    // When changes stop, transmitting ends only after 500 ms with no further
                    // change.
                    this.hideTimer.Change(HideDelayPeriod, -1);
                }
            }
        }

        /// <summary>
        /// hidePending guards against a callback that was already queued when ClearDatabase
        /// cancelled the timer.
        /// </summary>
        private void OnHideTimerElapsed(object state)
        {
            // we've not received an event since disabling the property
            // so go back to normal
            if (this.hidePending)
            {
                this.hidePending = false;
                // Clearing transmitting re-enables outgoing sends in BatchBuildActivator.
                this.transmitting = false;

                // update the display properties
                this.Display(this.currentValue);
            }
        }

        #endregion
    }
}
