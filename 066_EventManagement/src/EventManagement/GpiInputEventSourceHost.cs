/*
 * Turns GPI input activity into a boolean event status. Build creates a GpiSignalDest for the
 * parent routing id, subscribes to its DetectedActivity event and registers it under this host's
 * event routing id. Destroy undoes all three steps, and Build calls Destroy first so that a
 * rebuild replaces the registration instead of adding a second one. OnDetectedActivity reads the
 * first GPI state, applies inversion and picks the new status from the configured action, using
 * pressTimestamp and previousState, which it keeps between calls. Settings are carried in a
 * protobuf memento and in settings event args, and UpdateData remaps the action for data saved by
 * older versions.
 */
using System.Diagnostics;
using System.Linq;
using ProtoBuf;
using PRIRORA.ConsoleIO;
using PRIRORA.EventManagement;
using PRIRORA.EventManagement.Display;
using static PRIRORA.EventManagement.EventModuleHost;
using PRIRORA.GpiIO;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.EventManagement.Display;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Client.DataClients.DataProviders;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.TalbeVik.InputActionLib;
using PRIRORA.StatusBarLib;
using PRIRORA.UtilsLib;

namespace EventManagement
{
    /// <summary>
    /// An EventSourceHost that triggers on GPI inputs.
    /// </summary>
    class GpiInputEventSourceHost : EventSourceHost
    {

        #region Member Variables

        private const string TypeName = "GpiInputEventSourceHost";

        private GpiSignalDest signalDest;
        private GpiInputAction action;
        private bool inverted;
        private readonly bool isRoutable = true;
        /// <summary>
        /// Stopwatch ticks recorded whenever the final else branch runs, which includes every press
        /// for the NormallyOn and NormallyOff actions; a later release compares against it to
        /// detect a long click.
        /// </summary>
        private long pressTimestamp;
        /// <summary>
        /// Status saved by the final else branch before it applies the raw input, so a later
        /// NormallyOn or NormallyOff release can toggle relative to the status that held before the
        /// press.
        /// </summary>
        private bool previousState;

        #endregion

        #region Construction

        public GpiInputEventSourceHost(int eventRoutingId, int parentRoutingId, PRIRORA.Severity.SeverityTraceSource traceSource)
            : base(eventRoutingId, parentRoutingId, traceSource)
        {
            action = GpiInputAction.Momentary;
            inverted = false;
        }
        #endregion

        #region EventSourceHost

        protected override string DebugTracableTypeName
        {
            get { return GpiInputEventSourceHost.TypeName; }
        }

        public override bool IsRoutable
        {
            get { return this.isRoutable; }
        }

        /// <summary>
        /// Returns null before Build has run or after Destroy.
        /// </summary>
        public override IRoutable GetRoutable()
        {
            return this.signalDest;
        }

        public override void Build()
        {
            Destroy();

            base.Build();

            this.signalDest = new GpiSignalDest(m_parentRoutingId);
            this.signalDest.DetectedActivity += this.OnDetectedActivity;

            // Destroy builds a range with the same scope, routing id and destination to deregister
            // it, so these values must stay in step.
            LocalTriggerIORegistry.Instance.RegisterRange(new TriggerSlotIORange(SubHostID.IdGeneratorRoutingScope, m_eventRoutingId) { Dests = new[] { this.signalDest } });
        }

        public override void Destroy()
        {
            if (this.signalDest != null)
            {
                LocalTriggerIORegistry.Instance.DeregisterRange(new TriggerSlotIORange(SubHostID.IdGeneratorRoutingScope, this.m_eventRoutingId) { Dests = new[] { this.signalDest } });
                this.signalDest.DetectedActivity -= this.OnDetectedActivity;
                // Clearing the field makes a repeated Destroy skip deregistration.
                this.signalDest = null;
            }

            base.Destroy();
        }

        /// <summary>
        /// Called when GPI activity is detected
        /// </summary>
        /// <param name="sender">Sender of the event. Type: GpiSignalDest</param>
        /// <param name="e">GpiInputEventArgs data</param>
        private void OnDetectedActivity(object sender, GpiInputEventArgs e)
        {
            TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Detected GPI Activity", new object[0]);

            var gpiInput = e.Data as GpiCollection;
            if (gpiInput != null)
            {
                // Only the first GPI in the collection is used; an empty list gives null and the
                // event is ignored, as is a NoInput state.
                var status = gpiInput.GpiList.FirstOrDefault();

                if (status != null && status.Status != Gpi.State.NoInput)
                {
                    // When inverted, an Off state counts as pressed.
                    bool isOn = this.inverted ? status.Status == Gpi.State.Off : status.Status == Gpi.State.On;

                    // A long click is only possible on release: the elapsed ticks are compared
                    // with PressHoldDuration converted from milliseconds, e.g. a Frequency of
                    // 10,000,000 and a duration of 500 give a threshold of 5,000,000 ticks.
                    bool longClick = !isOn &&
                                     Stopwatch.GetTimestamp() - this.pressTimestamp >
                                     Stopwatch.Frequency * MouseTouchSettings.PressHoldDuration / 1000.0;

                    // Falls back to false when the current status is not a BoolValueEventArgs.
                    bool isEnabled = (this.CurrentStatus as BoolValueEventArgs)?.BoolValue ?? false;

                    // Momentary toggles on each press, and a release re-sends the unchanged
                    // status.
                    if (this.action == GpiInputAction.Momentary)
                    {
                        if (isOn)
                            isEnabled = !isEnabled;
                    }
                    else if ((this.action == GpiInputAction.NormallyOn) && !isOn && !longClick)
                    {
                        // NormallyOn, short release: press saved previousState false and set the
                        // status on, so the status becomes !false = true and stays latched; a long
                        // release falls through to the final branch and follows the input back to
                        // off.
                        isEnabled = !this.previousState;
                    }
                    else if ((this.action == GpiInputAction.NormallyOff) && !isOn && longClick)
                    {
                        // NormallyOff mirrors this: a long hold toggles relative to the status
                        // before the press, while a short release falls through and follows the
                        // input.
                        isEnabled = !this.previousState;
                    }
                    else
                    {
                        // Reached on every press, on releases that do not toggle, and on every
                        // event for any other action; the status follows the input, with inversion
                        // applied, and the press time is recorded.
                        this.previousState = isEnabled;

                        isEnabled = status.Status == Gpi.State.On;
                        if (this.inverted)
                            isEnabled = !isEnabled;

                        this.pressTimestamp = Stopwatch.GetTimestamp();
                    }

                    this.SetCurrentStatus(isEnabled ? BoolValueEventArgs.True : BoolValueEventArgs.False);
                }
            }
        }

        public override void InvokeTest(bool on)
        {
            // The test feeds a single GPI numbered 1 through the same handler, so its result
            // depends on the action and inversion just as real input would.
            var args = new GpiInputEventArgs(new GpiCollection(new Gpi(1, on ? Gpi.State.On : Gpi.State.Off)));
            this.OnDetectedActivity(this.signalDest, args);
        }

        public override void ConfigureFromMemento(EventModuleHostMemento memento, Event owner, bool isFromFileImport)
        {
            base.ConfigureFromMemento(memento, owner, isFromFileImport);

            var mem = memento as GpiInputEventSourceHostMemento;
            if (mem != null)
            {
                // Press timing and previousState are left as they are, and the signal destination
                // is not rebuilt.
                this.action = mem.Action;
                this.inverted = mem.Inverted;
            }
        }

        public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, Event owner)
        {
            base.ConfigureFromEventArgs(args, owner);

            var args2 = args as GpiEventSourceSettingsValueEventArgs;
            if (args2 != null)
            {
                this.action = args2.Action;
                this.inverted = args2.Inverted;
            }
        }

        public override EventModuleHostMemento CreateMemento()
        {
            return new GpiInputEventSourceHostMemento(m_eventRoutingId, m_parentRoutingId, action, inverted, SourceStatusIsIgnored, SourceIsEventTally);
        }

        public override EventModuleSettingsValueEventArgs CollateEventArgs()
        {
            return new GpiEventSourceSettingsValueEventArgs(m_eventRoutingId,
                                                            m_parentRoutingId,
                                                            IsEnabled,
                                                            CurrentStatusBool,
                                                            action,
                                                            inverted,
                                                            SourceStatusIsIgnored,
                                                            SourceIsEventTally);
        }
        public override void UpdateData(int oldMajorVersion, int oldMinorVersion)
        {
            // Applies to data saved before version 1.2, i.e. a major version below 1, or 1.0 and
            // 1.1. The else-if stops a value that was just changed from Invalid to Momentary from
            // being changed again to Latch.
            if (oldMajorVersion < 1 || (oldMajorVersion == 1 && oldMinorVersion <= 1))
            {
                if (this.action == GpiInputAction.Invalid)
                {
                    this.action = GpiInputAction.Momentary;
                }
                else if (this.action == GpiInputAction.Momentary)
                {
                    this.action = GpiInputAction.Latch;
                }
            }
        }

        #endregion

        #region Memento
        [ProtoContract]
        public class GpiInputEventSourceHostMemento : EventSourceHost.EventSourceHostMemento
        {
            /// <summary>
            /// Protobuf field numbers identify the stored values, so changing them would stop saved
            /// mementos from reading back into the same fields.
            /// </summary>
            [ProtoMember(1)]
            private readonly GpiInputAction action;

            [ProtoMember(2)]
            private readonly bool inverted;

            #region Construction

            /// <summary>
            /// Parameterless constructor used when the memento is deserialized.
            /// </summary>
            public GpiInputEventSourceHostMemento()
            {
            }

            public GpiInputEventSourceHostMemento(int eventRoutingId, int parentRoutingId, GpiInputAction action, bool inverted,
                                       bool sourceStatusIsIgnored, bool sourceIsEventTally)
                : base(eventRoutingId, parentRoutingId, sourceStatusIsIgnored, sourceIsEventTally, false)
            {
                this.action = action;
                this.inverted = inverted;
            }

            #endregion

            #region Properties

            public GpiInputAction Action
            {
                get { return action; }
            }

            public bool Inverted
            {
                get { return inverted; }
            }
            #endregion
        }
        #endregion
    }
}
