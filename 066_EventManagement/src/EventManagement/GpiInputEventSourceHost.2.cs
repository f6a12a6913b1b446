namespace EventManagement
{
    using System;
    using System.Diagnostics;
    using System.Linq;
    using ProtoBuf;
    using PRIRORA.ConsoleIO;
    using PRIRORA.EventManagement;
    using PRIRORA.GpiIO;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.Events;
    using PRIRORA.NetworkTypes.GpioLib;
    using PRIRORA.RoutingEngine.IO;
    using PRIRORA.UtilsLib;
    using static PRIRORA.NetworkTypes.Events.GpiInputAction;

    /// <summary>
    /// Event source driven by one GPI input. The input's On/Off state, optionally inverted, becomes
    /// a boolean status, following the configured GpiInputAction rules for toggle, tap and hold.
    /// </summary>
    internal class GpiInputEventSourceHost : PRIRORA.EventManagement.EventSourceHost
    {
        // GPI signal destination receiving the input activity
        private GpiSignalDest m_signalDest;

        private GpiInputAction m_action;
        private bool m_inverted;
        /// <summary>
        /// Stopwatch timestamp of the last press. It is compared against the press-hold duration
        /// when the input is released.
        /// </summary>
        private long m_lastPressTimestamp;
        /// <summary>
        /// Status just before the last press. Tap and hold actions flip this value on release.
        /// </summary>
        private bool m_previousState;
        private readonly bool m_isRoutable = true;

        /// <summary>
        ///     Constructor
        /// </summary>
        /// <param name="eventRoutingId">Routing identifier of this event source</param>
        /// <param name="parentRoutingId">Routing identifier of the parent</param>
        /// <param name="traceSource">Trace source for this instance</param>
        public GpiInputEventSourceHost(int eventRoutingId, int parentRoutingId, 
            PRIRORA.Severity.SeverityTraceSource traceSource) : base(eventRoutingId, parentRoutingId, traceSource)
        {
            m_action = TriggerValueChange;
            m_inverted = false;
        }

        /// <summary>
        ///     Logger name for tracing for this instance
        /// </summary>
        protected override string DebugTracableTypeName
        {
            get { return "GpiInputEventSourceHost"; }
        }

        /// <summary>
        ///     Is this a routable device instance.
        /// </summary>
        public override bool IsRoutable
        {
            get { return m_isRoutable; }
        }

        /// <summary>
        ///     Get the routable from this device instance if there is one.
        /// </summary>
        public override IRoutable GetRoutable()
        {
            return m_signalDest;
        }

        /// <summary>
        ///     Build the GPI signal destination and register its trigger range.
        /// </summary>
        public override void Build()
        {
            // Destroy runs first, so a rebuild deregisters the old destination before a new one is
            // registered.
            Destroy();

            base.Build();

            m_signalDest = new GpiSignalDest(
                m_parentRoutingId,
                1);

            m_signalDest.DetectedActivity += OnDetectedActivity;

            var h = LocalTriggerIORegistry.Instance;
            // The range is built from the same routing id and destination as the one Destroy
            // deregisters, so both calls describe the same range.
            var e = new TriggerSlotIORange(SubHostID.None, m_eventRoutingId);
            var temp = e;
            temp.Dests = new[] { m_signalDest };

            h.RegisterRange(e);
        }

        /// <summary>
        ///     Cleanup the rebuildable service then base class.
        /// </summary>
        public override void Destroy()
        {
            if (m_signalDest != null)
            {
                var h = LocalTriggerIORegistry.Instance;
                var e = new TriggerSlotIORange(SubHostID.None, m_eventRoutingId);
                var temp = e;
                temp.Dests = new[] { m_signalDest };

                h.DeregisterRange(e);

                m_signalDest.DetectedActivity -= OnDetectedActivity;
                m_signalDest = null;
            }

            base.Destroy();
        }

        /// <summary>
        ///     Update the event status when GPI activity is detected
        /// </summary>
        private void OnDetectedActivity(object sender, GpiInputEventArgs args)
        {
            TraceEvent(TraceEventType.Information, 0, "Detected GPI Activity");

            // Only the first GPI in the collection is read. Empty collections, non-collection data
            // and Unknown states are ignored.
            if (!(args.Data is GpiCollection gpiData)) return;
            var primaryGpi = gpiData.GpiList.FirstOrDefault();

            if (primaryGpi == null || primaryGpi.Status == Gpi.State.Unknown) return;
            var active = m_inverted ? primaryGpi.Status == Gpi.State.Off : primaryGpi.Status == Gpi.State.On;

            // Check for press and hold
            var holdElapsed =
                !active &&
                Stopwatch.GetTimestamp() - m_lastPressTimestamp > Stopwatch.Frequency *
                MouseTouchSettings.PressHoldDuration / 1000.0;

            // We need the control's current state
            var bsv = CurrentStatus as BoolValueEventArgs;
            // When there is no boolean status yet, the current state is taken as false.
            var outputFlag = bsv != null && bsv.BoolValue;

            // Depending on what we are expected to do now...
            if (m_action == TriggerValueChange)
            {
                // Flip on active, otherwise do nothing
                if (active) outputFlag = !outputFlag;
            }
            else if (m_action == FlipOnTap && !active && !holdElapsed)
            {
                // Released before the hold expired, flip the state from before the press
                outputFlag = !m_previousState;
            }
            else if (m_action == FlipOnHold && !active && holdElapsed)
            {
                // Released after the hold expired, flip the state from before the press
                outputFlag = !m_previousState;
            }
            else
            {
                // Remember the state from before this change
                m_previousState = outputFlag;

                // Simple matter of setting it to active or inactive
                outputFlag = primaryGpi.Status == Gpi.State.On;
                if (m_inverted) outputFlag = !outputFlag;

                // Note the last time of the press & hold
                m_lastPressTimestamp = Stopwatch.GetTimestamp();
            }

            SetCurrentStatus(outputFlag ? BoolValueEventArgs.True : BoolValueEventArgs.False);
        }

        /// <summary>
        /// Test calls the handler directly, using the real destination as sender. A test therefore
        /// goes through the same action logic as real input.
        /// </summary>
        public override void InvokeTest(bool on)
        {
            // Fake a pulse
            var activity =
                new GpiInputEventArgs(
                    new GpiCollection(new Gpi(1, on ? Gpi.State.On : Gpi.State.Off)));

            // Synchronously call handler to detect activity
            OnDetectedActivity(m_signalDest, activity);
        }

        /// <summary>
        ///     Restore state from memento.
        /// </summary>
        /// <param name="memento">The memento.</param>
        /// <param name="owner">Event that owns this object</param>
        public override void ConfigureFromMemento(EventModuleHost.EventModuleHostMemento memento, Event owner)
        {
            base.ConfigureFromMemento(memento, owner);
            var gpiMemento = memento as GpiInputEventSourceHostMemento;
            if (gpiMemento != null)
            {
                // Action and inversion are only read when activity arrives, so no rebuild is
                // needed here.
                m_action = gpiMemento.Action;
                m_inverted = gpiMemento.Inverted;
            }
        }

        /// <summary>
        ///     Configure from given event module settings
        /// </summary>
        /// <param name="args">Event module settings</param>
        public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, Event owner)
        {
            base.ConfigureFromEventArgs(args, owner);
            var settings = args as GpiEventSourceSettingsValueEventArgs;
            if (settings != null)
            {
                m_action = settings.Action;
                m_inverted = settings.Inverted;
            }
        }

        /// <summary>
        ///     Get save memento.
        /// </summary>
        /// <returns>The memento.</returns>
        public override EventModuleHost.EventModuleHostMemento CreateMemento()
        {
            return new GpiInputEventSourceHostMemento(m_eventRoutingId, m_parentRoutingId,
                m_action, m_inverted, SourceStatusIsIgnored, SourceIsEventTally);
        }

        /// <summary>
        ///     Collate up configuration of this event into a command
        /// </summary>
        /// <returns>Network command</returns>
        public override EventModuleSettingsValueEventArgs CollateEventArgs()
        {
            return new GpiEventSourceSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId,
                IsEnabled,
                CurrentStatusBool,
                m_action,
                m_inverted,
                SourceStatusIsIgnored,
                SourceIsEventTally);
        }

        /// <summary>
        ///     Update internal data from old format
        /// </summary>
        /// <param name="oldMajorVersion">Old major version of the data to be upgraded</param>
        /// <param name="oldMinorVersion">Old minor version of the data to be upgraded</param>
        public override void UpdateData(int oldMajorVersion, int oldMinorVersion)
        {
            // This upgrade applies only to data saved at version 1.1 or earlier. It maps old
            // action values to their current meaning.
            if (oldMajorVersion < 1 || (oldMajorVersion == 1 && oldMinorVersion <= 1))
                // By default act like a button (originally off)
                if (m_action == Off)
                    m_action = TriggerValueChange;
                else if (m_action == TriggerValueChange)
                    // Changes meaning so  we need to change it...
                    m_action = InvertOnDownNormalOnUpFlipOnHold;
        }

        /// <summary>
        /// Saved form of the action and inversion. Protobuf member numbers 1 and 2 are part of the
        /// stored format.
        /// </summary>
        [ProtoContract]
        public class GpiInputEventSourceHostMemento : EventSourceHostMemento
        {
            #region Member variables
            [ProtoMember(1)]
            private readonly GpiInputAction m_action;
            [ProtoMember(2)]
            private readonly bool m_inverted;

            #endregion

            #region Construction

            // Default constructor for deserialization
            public GpiInputEventSourceHostMemento()
            {
            }

            public GpiInputEventSourceHostMemento(
                int eventRoutingId,
                int parentRoutingId,
                GpiInputAction action,
                bool inverted,
                bool sourceStatusIsIgnored, 
                bool sourceIsEventTally) :
                base(
                    eventRoutingId,
                    parentRoutingId,
                    sourceStatusIsIgnored,
                    sourceIsEventTally)
            {
                m_action = action;
                m_inverted = inverted;
            }
            #endregion
            public GpiInputAction Action
            {
                get { return m_action; }
            }

            public bool Inverted
            {
                get { return m_inverted; }
            }
        }
    }
}
