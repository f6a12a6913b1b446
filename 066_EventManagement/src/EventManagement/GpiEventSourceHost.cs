/*
 * Turns activity on a single-signal GPI destination into a boolean status. Build creates the
 * destination, subscribes to its activity and registers it in LocalTriggerIORegistry under this
 * host's event routing id. Destroy deregisters it and drops it. On each activity the first GPI's
 * state is applied by the configured action: Toggle flips on active edges, Momentary follows the
 * level, and PressHold latches on after a long enough press. Inversion swaps which level counts as
 * active. The action and inversion come from a memento or settings args without a rebuild.
 * UpdateData remaps action values stored by older data versions.
 */
using System;
using System.Diagnostics;
using System.Linq;
using ProtoBuf;
using PRIRORA.ConsoleIO;
using PRIRORA.EventManagement;
using static PRIRORA.EventManagement.EventModuleHost;
using PRIRORA.GpiIO;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.InputActionLib;
using PRIRORA.UtilsLib;

namespace EventManagement
{
    class GpiEventSourceHost : PRIRORA.EventManagement.EventSourceHost
    {
        private GpiSignalDest gpiInput;
        private GpiInputAction action = GpiInputAction.Toggle;
        private bool inverted = false;
        /// <summary>
        /// Stopwatch timestamp of the last edge that was applied; PressHold uses it to measure how
        /// long the input was held.
        /// </summary>
        private long heldSinceStamp = 0;
        private readonly bool isRoutable = true;

        public GpiEventSourceHost(int eventRoutingGroupId, int eventRoutingId, SeverityTraceSource nextHandler) : base(eventRoutingGroupId, eventRoutingId, nextHandler)
        {
        }

        /// <summary>
        /// Always routable; GetRoutable hands out the destination, which is null before Build and
        /// after Destroy.
        /// </summary>
        public override bool IsRoutable
        {
            get { return isRoutable; }
        }

        public override IRoutable GetRoutable()
        {
            return gpiInput;
        }

        public override void Build()
        {
            Destroy();
            base.Build();

            gpiInput = new GpiSignalDest(m_parentRoutingId, 1);
            gpiInput.DetectedActivity += HandleGpiActivity;
            LocalTriggerIORegistry registry = LocalTriggerIORegistry.Instance;
            registry.RegisterRange(new TriggerSlotIORange(SubHostID.Event, m_eventRoutingId) {Dests = new GpiSignalDest[] {gpiInput} });
        }

        public override void Destroy()
        {
            if (gpiInput != null) {
                LocalTriggerIORegistry registry = LocalTriggerIORegistry.Instance;
                // Deregistration uses a newly built range with the same sub-host, routing id and
                // destination as the one registered in Build.
                registry.DeregisterRange(new TriggerSlotIORange(SubHostID.Event, m_eventRoutingId) {Dests = new GpiSignalDest[] {gpiInput} });
                gpiInput.DetectedActivity -= HandleGpiActivity;
                gpiInput = null;
            }

            base.Destroy();
        }

        private void HandleGpiActivity(object sender, GpiInputEventArgs args)
        {
            TraceEvent(TraceEventType.Information, 0, "Detected GPI Activity");
            // Only the first GPI of a collection counts; other data types, an empty list or
            // NoState are ignored.
            var dataAsGpiCollection = args.Data as GpiCollection;
            if (dataAsGpiCollection != null)
            {
                var gpi = dataAsGpiCollection.GpiList.FirstOrDefault();
                if (gpi != null && gpi.Status != Gpi.State.NoState) {
                    // The active edge is On normally and Off when inverted.
                    bool onActivity = (inverted) ? gpi.Status == Gpi.State.Off : gpi.Status == Gpi.State.On;

                    // Toggle reacts only to active edges; Momentary and PressHold react to both
                    // edges.
                    if ((!(action == GpiInputAction.Toggle) || onActivity))
                    {
                        // Any status that is not a BoolValueEventArgs counts as off.
                        bool ledIsOn = (CurrentStatus is BoolValueEventArgs && ((BoolValueEventArgs)CurrentStatus).BoolValue);
                        if (action == GpiInputAction.Toggle) {
                            // For example, off then press gives on, the release is ignored, and
                            // the next press gives off.
                            ledIsOn = !ledIsOn;
                        }
                        else { // momentary or press/hold 
                            
                            bool heldLongEnough = false;
                            if (!onActivity) {
                                // PressHoldDuration is converted from milliseconds to Stopwatch
                                // ticks; with a frequency of 10,000,000 and a duration of 500 the
                                // threshold is 5,000,000 ticks.
                                heldLongEnough = (Stopwatch.GetTimestamp() - heldSinceStamp) > Stopwatch.Frequency * MouseTouchSettings.PressHoldDuration / 1000.0;
                            }

                            // The only case skipped is a PressHold release after a long hold, so
                            // the status stays on (latched). Every other case follows the level
                            // and restarts the hold timer. For PressHold, a press sets on, a
                            // release after the duration keeps on, and an earlier release sets
                            // off.
                            if (onActivity || action != GpiInputAction.PressHold || !heldLongEnough) {
                                ledIsOn = (gpi.Status == Gpi.State.On);
                                if (inverted) {
                                    ledIsOn = !ledIsOn;
                                }
                                heldSinceStamp = Stopwatch.GetTimestamp();
                            }
                        }

                        CurrentStatus = (ledIsOn) ? BoolValueEventArgs.True : BoolValueEventArgs.False;
                    }
                }
            }
        }

        public override void InvokeTest(bool on)
        {
            // Simulates GPI 1 in the On or Off state through the real handler, so the action and
            // inversion apply as for real input.
            var simulatedGpiArgs = new GpiInputEventArgs(new GpiCollection(new Gpi(1, (on) ? Gpi.State.On : Gpi.State.Off)));
            HandleGpiActivity(gpiInput, simulatedGpiArgs);
        }

        public override void ConfigureFromMemento(EventModuleHostMemento memento, Event owner)
        {
            var moduleSourceHostMemento = memento as GpiEvSrcHostMemento;
            if (moduleSourceHostMemento != null) {
                // No rebuild is needed; the new action and inversion take effect on the next
                // activity.
                action = moduleSourceHostMemento.Action;
                inverted = moduleSourceHostMemento.Inverted;
            }
        }

        public override void ConfigureFromEventArgs(PRIRORA.NetworkTypes.Events.EventModuleSettingsValueEventArgs args, Event owner)
        {
            var gpiSrcHostArgs = args as GpiEventSourceSettingsValueEventArgs;
            if (gpiSrcHostArgs != null)
            {
                action = gpiSrcHostArgs.Action;
                inverted = gpiSrcHostArgs.Inverted;
            }
        }

        public override EventModuleHostMemento CreateMemento()
        {
            return new GpiEvSrcHostMemento(m_eventRoutingId, m_parentRoutingId, action, inverted);
        }

        public override PRIRORA.NetworkTypes.Events.EventModuleSettingsValueEventArgs CollateEventArgs()
        {
            return new PRIRORA.NetworkTypes.Events.GpiEventSourceSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, action, inverted);
        }

        public override void UpdateData(int oldMajorVersion, int oldMinorVersion)
        {
            // Data from version 1.1 or earlier remaps NoActionState to Toggle and Toggle to
            // Momentary. The else-if keeps a value just mapped to Toggle from moving on to
            // Momentary; for example, a stored Toggle from 1.1 becomes Momentary, while data from
            // 2.0 stays unchanged.
            if ((oldMajorVersion < 1) || ((oldMajorVersion == 1) && (oldMinorVersion <= 1))) {
                if (action == GpiInputAction.NoActionState) {
                    action = GpiInputAction.Toggle;
                } else if (action == GpiInputAction.Toggle) {
                    action = GpiInputAction.Momentary;
                }
            }
        }

        /// <summary>
        /// ProtoBuf member numbers 1 and 2 are the stored field tags and must stay stable; the
        /// empty constructor is for deserialization.
        /// </summary>
        [ProtoContract]
        public class GpiEvSrcHostMemento : EventSourceHostMemento
        {
            [ProtoMember(1)]
            private readonly GpiInputAction action;
            [ProtoMember(2)]
            private readonly bool inverted;

            public GpiEvSrcHostMemento()
            {
            }

            public GpiEvSrcHostMemento(int eventRoutingGroupId, int eventRoutingId,  
                                                         GpiInputAction action, bool inverted)
                : base(eventRoutingGroupId, eventRoutingId)
            {
                this.action = action;
                this.inverted = inverted;
            }

            public GpiInputAction Action { get { return action; } }

            public bool Inverted { get { return inverted; } }
        }
    }
}
