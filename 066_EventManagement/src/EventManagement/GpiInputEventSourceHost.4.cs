/*
 * Turns GPI input activity into an on/off event status. Build creates a GPI signal destination,
 * subscribes to its activity and registers it in the local trigger IO registry under this event's
 * routing id. Destroy deregisters it and unsubscribes. Each activity report is read from the first
 * GPI in the collection and applied through the configured input action: toggle, latch, or a hold
 * variant. A press timestamp and the status captured at the last press tell short presses from
 * long ones. Configuration only sets the action and the inversion flag, which are read on the next
 * activity, and UpdateData remaps actions stored by older data versions.
 */
using System;
using System.Linq;
using System.Diagnostics;
using ProtoBuf;
using PRIRORA.ConsoleIO;
using PRIRORA.EventManagement;
using PRIRORA.GpiIO;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace EventManagement
{
    /// <summary>
    /// This Event Source Host class is intended to handle events received by a GPI handler.
    /// </summary>
    internal class GpiInputEventSourceHost : EventSourceHost
    {
        #region Members

        private GpiSignalDest _signalDest;
        private GpiInputAction _inputAction;
        private bool _invertActiveHigh;
        /// <summary>
        /// Stopwatch tick count recorded whenever the fallback branch of the activity handler runs,
        /// such as on a press for latch or hold modes; the hold test measures from it.
        /// </summary>
        private long _pressTimestamp;
        /// <summary>
        /// The status captured just before the last fallback-branch update; latch and hold releases
        /// set the status to its inverse.
        /// </summary>
        private bool _releaseState;
        private readonly bool m_singleSourceGpiInputEventSourceHost = true;

        #endregion // end Members

        #region Private Methods

        /// <summary>
        /// The sender is not used, so InvokeTest can pass a null destination. Reports whose first
        /// GPI is missing or in the Unknown state change nothing.
        /// </summary>
        private void _OnDetectedGpiActivity(object sender, GpiInputEventArgs args)
        {
            TraceEvent(TraceEventType.Information, 0, "Detected GPI Activity");
            GpiCollection gpiCollection = args.Data as GpiCollection;
            if (gpiCollection != null)
            {
                Gpi gpi = gpiCollection.GpiList.FirstOrDefault();
                if (gpi != null && gpi.Status != Gpi.State.Unknown)
                {
                    bool pressed = ( _invertActiveHigh
                        ? gpi.Status == Gpi.State.Off
                        : gpi.Status == Gpi.State.On);
                    // Frequency is ticks per second, so the duration is read as milliseconds. For
                    // example, at 10,000,000 ticks per second and a 500 ms setting, a release
                    // counts as a hold after more than 5,000,000 ticks.
                    bool holdPress = !pressed &&
                        ((Stopwatch.GetTimestamp() - _pressTimestamp) >
                        (Stopwatch.Frequency * MouseTouchSettings.PressHoldDuration / 1000.0));
                    BoolValueEventArgs invSts = CurrentStatus as BoolValueEventArgs;
                    bool newStatus =  (invSts != null) && invSts.BoolValue;
                    // In toggle mode a press flips the current status and a release keeps it.
                    if (_inputAction == GpiInputAction.Toggle)
                    {
                        if (pressed)
                            newStatus = !newStatus;
                    }
                    else if (_inputAction == GpiInputAction.Latch && !pressed && !holdPress)
                    {
                        newStatus = !_releaseState;
                    }
                    else if (_inputAction == GpiInputAction.Hold2 && !pressed && holdPress)
                    {
                        newStatus = !_releaseState;
                    }
                    else
                    {
                        _releaseState = newStatus;
                        newStatus = ( gpi.Status == Gpi.State.On );
                        if (_invertActiveHigh)
                            newStatus = !newStatus;
                        _pressTimestamp = Stopwatch.GetTimestamp();
                    }
                    SetCurrentStatus((newStatus ? BoolValueEventArgs.True : BoolValueEventArgs.False));
                }
            }
        }
        #endregion

        #region Constructors

        public GpiInputEventSourceHost(int eventRoutingId, int parentRoutingId, SeverityTraceSource tracer) :
            base (eventRoutingId, parentRoutingId, tracer)
        {
            _inputAction = GpiInputAction.Toggle;
            _invertActiveHigh = false;
        }

        #endregion

        #region Methods

        #region EventModuleHost Virtual Methods

        #region EventSourceHost Virtual Methods

        protected override string DebugTracableTypeName => "GpiInputEventSourceHost";

        /// <summary>
        /// Always true, so this host is always treated as routable; GetRoutable returns null before
        /// Build and after Destroy.
        /// </summary>
        public override bool IsRoutable => m_singleSourceGpiInputEventSourceHost;

        public override IRoutable GetRoutable()
        {
            return _signalDest;
        }

        public override void Build()
        {
            Destroy();
            base.Build();
            // Each Build makes a new destination with a newly assigned thread id; the earlier one
            // was already released by the Destroy call above.
            _signalDest = new GpiSignalDest(m_parentRoutingId, ThreadManager.AssignNextThreadId());
            _signalDest.DetectedActivity += _OnDetectedGpiActivity;

            var IORegistry = LocalTriggerIORegistry.Instance;
            var triggerSlotIORange = new TriggerSlotIORange(SubHostID.Input_Action_Manager, m_eventRoutingId) { Dests = new GpiSignalDest[] { _signalDest } };
            IORegistry.RegisterRange(triggerSlotIORange);
        }

        /// <summary>
        /// Disconnects the event from everything.
        /// </summary>
        public override void Destroy()
        {
            if (_signalDest != null)
            {
                var IORegistry = LocalTriggerIORegistry.Instance;
                // Deregisters with a new range built from the same subhost, routing id and
                // destination that Build registered.
                var triggerSlotIORange = new TriggerSlotIORange(SubHostID.Input_Action_Manager, m_eventRoutingId) { Dests = new GpiSignalDest[] { _signalDest } };
                IORegistry.DeregisterRange(triggerSlotIORange);

                _signalDest.DetectedActivity -= _OnDetectedGpiActivity;
                _signalDest = null;
            }
            base.Destroy();
        }

        public override void InvokeTest(bool on)
        {
            // A synthetic collection with a single GPI numbered 1 goes through the same handler,
            // so the configured action and inversion apply to tests too.
            GpiInputEventArgs eventArgs = new GpiInputEventArgs
                (new GpiCollection(new Gpi(1, on ? Gpi.State.On : Gpi.State.Off)));
            _OnDetectedGpiActivity(_signalDest, eventArgs);
        }
        #endregion // end EventSourceHost Virtual Methods

        #endregion // end EventModuleHost Virtual Methods

        #region ConfigureFrom...  CreateMemento Methods

        /// <summary>
        /// Modifies the state of this EventModuleHost with the information
        /// contained in the memento.  This is used to recreate a state.
        /// </summary>
        public override void ConfigureFromMemento(EventModuleHostMemento memento, Event owner)
        {
            base.ConfigureFromMemento(memento, owner);

            GpiEventSourceHostMemento mem = memento as GpiEventSourceHostMemento;
            if (mem != null)
            {
                _inputAction = mem.Action;
                // Unlike the function source host, neither configure method rebuilds; the new
                // action and inversion take effect on the next activity.
                _invertActiveHigh = (bool)mem.Inverted;
            }
        }

        public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, Event owner)
        {
            base.ConfigureFromEventArgs(args, owner);

            GpiEventSourceSettingsValueEventArgs eventArgs = args as GpiEventSourceSettingsValueEventArgs;
            if (eventArgs != null)
            {
                _inputAction = eventArgs.Action;
                _invertActiveHigh = eventArgs.Inverted;
            }
        }

        public override EventModuleHostMemento CreateMemento()
        {
            return new GpiEventSourceHostMemento(m_eventRoutingId,
                m_parentRoutingId, _inputAction, _invertActiveHigh, SourceStatusIsIgnored, SourceIsEventTally);
        }

        public override EventModuleSettingsValueEventArgs CollateEventArgs()
        {
            return new GpiEventSourceSettingsValueEventArgs(m_eventRoutingId,
                m_parentRoutingId, _inputAction, _invertActiveHigh, SourceStatusIsIgnored, SourceIsEventTally);
        }

        #endregion

        /// <summary>
        /// Data from any version up to 1.1 is remapped: Press_Release becomes Toggle and Toggle
        /// becomes Hold. The else-if keeps a value from being remapped twice, so Press_Release ends
        /// as Toggle, not Hold. Version 1.2 and later data is unchanged.
        /// </summary>
        public override void UpdateData(int oldMajorVersion, int oldMinorVersion)
        {
            if(oldMajorVersion < 1 || (oldMajorVersion == 1 && oldMinorVersion <= 1))
            {
                if (_inputAction == GpiInputAction.Press_Release)
                    _inputAction = GpiInputAction.Toggle;
                else if (_inputAction == GpiInputAction.Toggle)
                    _inputAction = GpiInputAction.Hold;
            }
        }

        #endregion

        #region Nested Classes

        #region GpiEventSourceHostMemento Class

        [ProtoContract]
        public class GpiEventSourceHostMemento : EventSourceHostMemento
        {
            [ProtoMember(1)]
            private readonly GpiInputAction _Action;
            [ProtoMember(2)]
            private readonly bool _Inverted;

            /// <summary>
            /// Gives the serializer a way to create an empty instance.
            /// </summary>
            public GpiEventSourceHostMemento()
            {
            }

            public GpiEventSourceHostMemento(int eventRoutingId, int parentRoutingId,
                    GpiInputAction action, bool invertActiveHigh, bool ignoreStatus, bool eventOnOneTimeStatus)
                : base(eventRoutingId, parentRoutingId, ignoreStatus, eventOnOneTimeStatus, false)
            {
                _Action = action;
                _Inverted = invertActiveHigh;
            }

            public GpiInputAction Action => _Action;

            public bool Inverted => _Inverted;
        }

        #endregion // end GpiEventSourceHostMemento Class

        #endregion // end Nested Classes
    }
}
