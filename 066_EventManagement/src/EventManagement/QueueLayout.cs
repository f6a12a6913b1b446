/*
 * Drives an event source's on/off status from a single GPI input, according to an input action
 * mode and an inversion flag. Build creates a one-input GPI destination, subscribes RegisterConfig
 * to its activity and registers it in the local trigger IO registry; Destroy deregisters it,
 * unsubscribes and drops it. RegisterConfig reads the first GPI of each incoming collection. In
 * HoldDown mode it toggles the status on each active input; in the other modes it follows the
 * input level, and ToggleIfShortHold also ignores a release that comes too long after the last
 * accepted change. The mode and the flag come from a memento or from settings args, and UpdateData
 * remaps modes stored by older data versions.
 */
using System;
using System.Diagnostics;
using System.Linq;
using ProtoBuf;
using PRIRORA.ConsoleIO;
using PRIRORA.EventManagement;
using PRIRORA.GpiIO;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.UtilsLib;

namespace EventManagement
{
    class QueueLayout : EventSourceHost
    {
        #region Data members

        /// <summary>
        /// Destination created by Build; null before the first Build and after Destroy.
        /// </summary>
        private GpiSignalDest valuesDisposed = null;

        /// <summary>
        /// Input action mode; HoldDown until configured.
        /// </summary>
        private GpiInputAction activeLine = GpiInputAction.HoldDown;
        /// <summary>
        /// When true, Off is the active input state and the followed level is inverted.
        /// </summary>
        private bool optionsCollection = false;
        /// <summary>
        /// Stopwatch timestamp of the last accepted level change in the modes other than HoldDown;
        /// 0 until the first one.
        /// </summary>
        private long namesList = 0;

        #endregion

        #region Constructors

        public QueueLayout(int activeManager, int wrapperSet)
            : base(activeManager, wrapperSet)
        {
        }
        #endregion
        #region Event Module Host Members

        public override IRoutable GetRoutable()
        {
            return valuesDisposed;
        }

        public override void Build()
        {
            Destroy();
            base.Build();
            valuesDisposed = new GpiSignalDest(m_parentRoutingId, 1);
            valuesDisposed.DetectedActivity += RegisterConfig;
            LocalTriggerIORegistry.Instance.RegisterRange(new TriggerSlotIORange(SubHostID.ClientRS485Gpi, m_eventRoutingId) { Dests = new[] { valuesDisposed } });
        }

        public override void Destroy()
        {
            if (valuesDisposed != null)
            {
                LocalTriggerIORegistry.Instance.DeregisterRange(new TriggerSlotIORange(SubHostID.ClientRS485Gpi, m_eventRoutingId) { Dests = new[] { valuesDisposed } });
                valuesDisposed.DetectedActivity -= RegisterConfig;
                valuesDisposed = null;
            }
            base.Destroy();
        }


        /// <summary>
        /// Payloads that are not a GpiCollection, empty lists and GPIs in the Unknown state leave
        /// the status unchanged.
        /// </summary>
        private void RegisterConfig(object activeManager, GpiInputEventArgs wrapperSet)
        {
            GpiCollection typedData = wrapperSet.Data as GpiCollection;
            if (typedData != null)
            {
                Gpi gpi = typedData.GpiList.FirstOrDefault();
                if (gpi != null && gpi.Status != Gpi.State.Unknown)
                {
                    // Whether the input is in its active state, for example On when not inverted
                    // and Off when inverted.
                    bool recNodeStatus = optionsCollection ? gpi.Status == Gpi.State.Off : gpi.Status == Gpi.State.On;
                    // In HoldDown mode an inactive input is ignored, so only active inputs toggle
                    // the status.
                    if (activeLine != GpiInputAction.HoldDown || recNodeStatus)
                    {
                        // A status that is not a BoolValueEventArgs counts as off.
                        bool eventStatus = CurrentStatus is BoolValueEventArgs && ((BoolValueEventArgs)CurrentStatus).BoolValue;

                        if (activeLine == GpiInputAction.HoldDown)
                            eventStatus = !eventStatus;
                        else
                        {
                            bool heldTooLong = false;
                            // Compares the elapsed ticks with PressHoldDuration converted from
                            // milliseconds. For example, with a frequency of 10,000,000 ticks per
                            // second and a 500 ms duration, a release more than 5,000,000 ticks
                            // after the last accepted change counts as held too long.
                            if (!recNodeStatus)
                                heldTooLong = (((Stopwatch.GetTimestamp() - namesList) > (Stopwatch.Frequency * MouseTouchSettings.PressHoldDuration / 1000.0)));

                            // The only case rejected is a release after too long a hold in
                            // ToggleIfShortHold mode, which leaves the status as it was and keeps
                            // the old timestamp.
                            if (recNodeStatus || activeLine != GpiInputAction.ToggleIfShortHold || !heldTooLong)
                            {
                                eventStatus = (gpi.Status == Gpi.State.On);
                                if (optionsCollection)
                                    eventStatus = !eventStatus;

                                // The timestamp is refreshed only when the level was accepted, so
                                // hold time is measured from the last accepted change.
                                namesList = Stopwatch.GetTimestamp();
                            }
                        }
                        CurrentStatus = eventStatus ? BoolValueEventArgs.True : BoolValueEventArgs.False;
                    }
                }
            }
        }

        public override void InvokeTest(bool on)
        {
            // Feeds a one-GPI collection through the normal path. With inversion set, a test with
            // on is therefore an inactive input, and in HoldDown mode a test with on toggles the
            // status rather than setting it.
            GpiInputEventArgs eventFound = new GpiInputEventArgs(new GpiCollection(new Gpi(1, on ? Gpi.State.On : Gpi.State.Off)));
            RegisterConfig(valuesDisposed, eventFound);
        }

        public override void ConfigureFromMemento(EventModuleHost.EventModuleHostMemento memento, Event owner)
        {
            // A memento of any other type is ignored and the current mode and flag stay.
            StubService typedMemento = memento as StubService;
            if (typedMemento != null)
            {
                activeLine = typedMemento.ReduceMethod;
                optionsCollection = typedMemento.ToggleNode;
            }
        }

        public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args)
        {
            // Args of any other type leave the mode and flag unchanged.
            GpiEventSourceSettingsValueEventArgs typedArgs = args as GpiEventSourceSettingsValueEventArgs;
            if (typedArgs != null)
            {
                activeLine = typedArgs.Action;
                optionsCollection = typedArgs.Inverted;
            }
        }

        public override EventModuleHost.EventModuleHostMemento CreateMemento()
        {
            return new StubService(m_eventRoutingId,
                                          m_parentRoutingId,
                                          activeLine,
                                          optionsCollection);
        }

        public override EventModuleSettingsValueEventArgs CollateEventArgs()
        {
            return new GpiEventSourceSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, activeLine, optionsCollection);
        }

        /// <summary>
        /// Applies only to data from version 1.1 or earlier. The else-if remaps each value once: a
        /// stored Latch becomes HoldDown and stops there, while a stored HoldDown becomes
        /// PressAndHold.
        /// </summary>
        public override void UpdateData(int oldMajorVersion, int oldMinorVersion)
        {
            if (oldMajorVersion < 1 || (oldMajorVersion == 1 && oldMinorVersion <= 1))
            {
                if (activeLine == GpiInputAction.Latch)
                    activeLine = GpiInputAction.HoldDown;
                else if (activeLine == GpiInputAction.HoldDown)
                    activeLine = GpiInputAction.PressAndHold;
            }
        }
        #endregion
        /// <summary>
        /// Protobuf memento holding the input action mode as member 1 and the inversion flag as
        /// member 2.
        /// </summary>
        [ProtoContract]
        public class StubService : EventSourceHostMemento
        {
            [ProtoMember(1)]
            private readonly GpiInputAction previousOutput;
            [ProtoMember(2)]
            private readonly bool currentWindow;

            public StubService()
            {

            }

            public StubService(int activeManager, int wrapperSet, GpiInputAction outputDisposed, bool optionsCollection) : base(activeManager, wrapperSet)
            {
                previousOutput = outputDisposed;
                currentWindow = optionsCollection;
            }
            public GpiInputAction ReduceMethod
            {
                get { return previousOutput; }
            }
            public bool ToggleNode
            {
                get { return currentWindow; }
            }
        }
    }
}
