/*
 * Drives a boolean event status from a single GPI input. Build creates a GpiSignalDest under the
 * parent routing id, listens for its activity and registers it with the local trigger registry
 * under the event routing id; Destroy deregisters an equal range and unhooks. For each report,
 * OnDetectedActivity reads the first GPI and applies the configured action. NonLatchingPress
 * toggles the status on each active press; the other actions follow the input level, except that
 * LongPress ignores a release that comes after the hold time. Configuration only stores the action
 * and inverted flag, and UpdateData converts actions from older stored data.
 */
using PRIRORA.ConsoleIO;
using PRIRORA.EventManagement;
using PRIRORA.GpiIO;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.UtilsLib;
using System;
using System.Diagnostics;
using System.Linq;
using ProtoBuf;

namespace EventManagement
{
    class GpiEventSourceHost : EventSourceHost
    {
        /// <summary>
        /// This is the endpoint GetRoutable returns; it is null before Build and after Destroy.
        /// </summary>
        private GpiSignalDest signalDest;
        private GpiInputAction action;
        private bool inverted;

        /// <summary>
        /// The Stopwatch timestamp of the last accepted edge, which the LongPress hold check
        /// measures from.
        /// </summary>
        private long lastPressTimestamp;

        [ProtoContract]
        public class GpiEventSourceHostMemento : EventSourceHostMemento
        {
            /// <summary>
            /// These protobuf member numbers identify the fields in stored data.
            /// </summary>
            [ProtoMember(1)]
            private readonly GpiInputAction action;
            [ProtoMember(2)]
            private readonly bool inverted;

            // Required for protobuf-net
            public GpiEventSourceHostMemento()
            {
            }

            public GpiEventSourceHostMemento(int eventRoutingId, int parentRoutingId,
                GpiInputAction action, bool inverted)
                : base(eventRoutingId, parentRoutingId)
            {
                this.action = action;
                this.inverted = inverted;
            }

            public GpiInputAction Action
            {
                get { return action; }
            }

            public bool Inverted
            {
                get { return inverted; }
            }
        }

        public GpiEventSourceHost(int eventRoutingId, int parentRoutingId)
            : base(eventRoutingId, parentRoutingId)
        {
            // Defaults that apply until a memento or settings args set other values.
            this.action = GpiInputAction.NonLatchingPress;
            this.inverted = false;
        }

        public override IRoutable GetRoutable()
        {
            return signalDest;
        }

        public override void Build()
        {
            Destroy();

            base.Build();

            signalDest = new GpiSignalDest(ParentRoutingId, 1);

            signalDest.DetectedActivity += OnDetectedActivity;

            // The registration key is the MemoryLocationWithCue sub-host together with the event
            // routing id.
            LocalTriggerIORegistry.Instance.RegisterRange(
                new TriggerSlotIORange(SubHostID.MemoryLocationWithCue, EventRoutingId)
                {
                    Dests = new[] { signalDest }
                });
        }

        public override void Destroy()
        {
            if (signalDest != null)
            {
                // The range is built the same way as in Build, so it matches what was registered.
                LocalTriggerIORegistry.Instance.DeregisterRange(
                    new TriggerSlotIORange(SubHostID.MemoryLocationWithCue, EventRoutingId)
                    {
                        Dests = new[] { signalDest }
                    });

                signalDest.DetectedActivity -= OnDetectedActivity;
                signalDest = null;
            }

            base.Destroy();
        }

        private void OnDetectedActivity(object sender, GpiInputEventArgs e)
        {
            var gpiCollection = e.Data as GpiCollection;
            if (gpiCollection != null)
            {
                // Only the first GPI is read; an empty list or an Unknown state leaves the status
                // unchanged.
                var gpi = gpiCollection.GpiList.FirstOrDefault();
                if ((gpi != null) && (gpi.Status != Gpi.State.Unknown))
                {
                    // When inverted, Off counts as the active press; for example, inverted with
                    // the input Off gives true.
                    bool newActivePress = inverted
                        ? gpi.Status == Gpi.State.Off
                        : gpi.Status == Gpi.State.On;

                    // NonLatchingPress ignores releases entirely; every other action handles both
                    // edges.
                    if ((action != GpiInputAction.NonLatchingPress) || newActivePress)
                    {
                        // The current status counts as active only when it is a true
                        // BoolValueEventArgs; any other status type reads as off.
                        bool isActive = CurrentStatus is BoolValueEventArgs &&
                            ((BoolValueEventArgs)CurrentStatus).BoolValue;

                        if (action == GpiInputAction.NonLatchingPress)
                        {
                            // Each press flips the state: the first press gives true, the second
                            // false.
                            isActive = !isActive;
                        }
                        else
                        {
                            var isHold = false;
                            if (!newActivePress)
                            {
                                // The hold check runs only on release and compares ticks. For
                                // example, with Frequency 10,000,000 and PressHoldDuration 500, a
                                // release more than 5,000,000 ticks (0.5 s) after the last
                                // accepted edge is a hold.
                                isHold = System.Diagnostics.Stopwatch.GetTimestamp() - this.lastPressTimestamp
                                    > Stopwatch.Frequency * MouseTouchSettings.PressHoldDuration / 1000d;
                            }
                            // An edge is skipped only when it is a release after the hold time
                            // under LongPress; the status is then reassigned its old value and the
                            // timestamp is kept.
                            if (newActivePress ||
                                (action != GpiInputAction.LongPress) ||
                                (!isHold))
                            {
                                // After the inversion below, this always ends up equal to
                                // newActivePress.
                                isActive = (gpi.Status == Gpi.State.On);
                                if (this.inverted)
                                {
                                    isActive = !isActive;
                                }

                                // The timestamp is reset on every accepted edge, releases
                                // included.
                                this.lastPressTimestamp = Stopwatch.GetTimestamp();
                            }
                        }

                        CurrentStatus = isActive ? BoolValueEventArgs.True : BoolValueEventArgs.False;
                    }
                }
            }
        }

        public override void InvokeTest(bool on)
        {
            // The test sends GPI 1 as On or Off. Under NonLatchingPress an on test toggles the
            // status and an off test changes nothing.
            var args = new GpiInputEventArgs(
                new GpiCollection(
                    new Gpi(1,
                        (on) ? Gpi.State.On : Gpi.State.Off)));
            // The handler does not read sender, so a test works even before Build, when signalDest
            // is null.
            OnDetectedActivity(signalDest, args);
        }

        public override void ConfigureFromMemento(EventModuleHost.EventModuleHostMemento memento, Event owner)
        {
            var gpiEventSourceMemento = memento as GpiEventSourceHostMemento;
            if (gpiEventSourceMemento != null)
            {
                // No rebuild is needed, because the handler reads these fields on every event.
                action = gpiEventSourceMemento.Action;
                inverted = gpiEventSourceMemento.Inverted;
            }
        }

        public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, Event owner)
        {
            var gpiEventArgs = args as GpiEventSourceSettingsValueEventArgs;
            if ((gpiEventArgs != null))
            {
                action = gpiEventArgs.Action;
                inverted = gpiEventArgs.Inverted;
            }
        }

        public override EventModuleHost.EventModuleHostMemento CreateMemento()
        {
            return new GpiEventSourceHostMemento(EventRoutingId, ParentRoutingId,
                action, inverted);
        }

        public override EventModuleSettingsValueEventArgs CollateEventArgs()
        {
            return new GpiEventSourceSettingsValueEventArgs(EventRoutingId, ParentRoutingId,
                action, inverted);
        }

        public override void UpdateData(int oldMajorVersion, int oldMinorVersion)
        {
            // The version must be 1.1 or earlier. Data from 0.5 is converted
            // here, but data from 2.0 or 1.2 is not.
            if ((oldMajorVersion < 1) ||
                ((oldMajorVersion == 1) && (oldMinorVersion <= 1)))
            {
                // The else-if keeps a value converted from Unknown from being converted a second
                // time. For example, NonLatchingPress saved at 1.1 becomes LatchingPress, while
                // the same value saved at 1.2 stays as it is.
                if (action == GpiInputAction.Unknown)
                {
                    action = GpiInputAction.NonLatchingPress;
                }
                else if (action == GpiInputAction.NonLatchingPress)
                {
                    action = GpiInputAction.LatchingPress;                    
                }
            }
        }
    }
}
