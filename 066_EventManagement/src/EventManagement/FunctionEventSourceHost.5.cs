/*
 * Reports true while any assigner control bound to a configured network function shows a lit LED,
 * and false otherwise. Build creates one EventAssignerControl per regular: every regular of the
 * function's regularity when m_ignoreRegular is set, else only the configured one. It assigns each
 * control to the function and listens for DisplayChanged. NetworkStateFn keeps the ids of controls
 * whose LED is not off and derives the status from whether any remain. m_eventLock guards the
 * control list and that id list, which Build, Destroy and the callback all touch. Both
 * configuration paths store the function, display name and flag, then rebuild.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.InputActionLib;
using PRIRORA.UtilsLib;
using ProtoBuf;
using PRIRORA.EventManagement;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.GpiIO;
using PRIRORA.ConsoleIO;
using PRIRORA.RoutingEngine.IO;

namespace EventManagement
{
    internal class FunctionEventSourceHost : EventSourceHost
    {
        private const string m_eventName = "FunctionEventSourceHost";

        protected NetworkFunctionId m_modeFunction;
        protected string m_displayName;
        protected bool m_ignoreRegular;

        /// <summary>
        /// Controls created by Build and owned by this host; Destroy detaches and releases every
        /// one.
        /// </summary>
        protected List<EventAssignerControl> m_controls = new List<EventAssignerControl>();

        /// <summary>
        /// Ids of controls currently lit; removing before adding keeps at most one entry per id.
        /// </summary>
        protected List<ControlId> m_runningEvents = new List<ControlId>();
        private object m_eventLock = new object();

        public FunctionEventSourceHost(int eventRoutingId, int parentRoutingId, SeverityTraceSource trace) : base(eventRoutingId, parentRoutingId, trace) { }

        public override void Build()
        {
            Destroy();
            base.Build();

            lock (m_eventLock)
            {
                // A null function, or one with regularity or location NotSet, creates no controls
                // at all.
                if (m_modeFunction != null && m_modeFunction.Regularity != AssignerRegularity.NotSet && m_modeFunction.Location != AssignerFunctionLocation.NotSet)
                {
                    int startRegular = m_modeFunction.Regular;

                    // With the flag on, every regular of the regularity is bound; with it off,
                    // only the configured regular is.
                    IEnumerable<int> regulars = m_ignoreRegular ? AssignerRegularityHelper.AllRegulars(m_modeFunction.Regularity) : new[] { startRegular };

                    foreach (int regular in regulars)
                    {
                        // With the flag on, each id copies the configured function and changes
                        // only the regular; with it off, the configured id is used as is.
                        NetworkFunctionId fId = m_ignoreRegular ? new NetworkFunctionId(m_modeFunction.Name, m_modeFunction.Regularity, regular, m_modeFunction.Index, m_modeFunction.Location) : m_modeFunction;

                        // The control name is the event name plus the regular, so regular 2 gives
                        // "FunctionEventSourceHost2" and each control in this host has its own id.
                        EventAssignerControl control = new EventAssignerControl(new ControlId(m_eventName + regular, AssignerRegularity.Local, m_eventRoutingId, m_parentRoutingId));

                        control.DisplayChanged += new EventHandler<ValueEventArgs>(NetworkStateFn);

                        // Subscribing before AssignById means a DisplayChanged raised during
                        // assignment still reaches NetworkStateFn.
                        Assigner.TheAssigner.AssignById(control, fId, m_modeFunction.Location);

                        m_controls.Add(control);
                    }
                }
            }
        }

        public override void Destroy()
        {
            lock (m_eventLock)
            {
                foreach (EventAssignerControl control in m_controls)
                {
                    control.DisplayChanged -= NetworkStateFn;
                    // The handler is detached before PrepareForDestroy, so notifications raised
                    // during teardown cannot change the status.
                    control.PrepareForDestroy();
                }

                // The running ids are cleared together with the controls, so ids from the old set
                // never count after a rebuild.
                m_runningEvents.Clear();
                m_controls.Clear();
            }

            base.Destroy();
        }

        private void NetworkStateFn(object sender, ValueEventArgs e)
        {
            LedValueEventArgs newArg = e as LedValueEventArgs;
            AssignableControl c = sender as AssignableControl;
            // Args that are not LED args, or a null argument, count as off.
            bool newValue = newArg != null && newArg.LedStatus != LedStatus.Off;

            if (c != null)
            {
                lock (m_eventLock)
                {
                    // Example: A lit, then B lit, then A off leaves [B], count 1, so the status
                    // stays true; B off then empties the list and the status turns false.
                    m_runningEvents.Remove(c.Id);

                    if (newValue)
                    {
                        m_runningEvents.Add(c.Id);
                    }

                    CurrentStatus = m_runningEvents.Count > 0 ? BoolValueEventArgs.True : BoolValueEventArgs.False;
                }
            }
            else if (sender is FunctionEventSourceHost)
            {
                // The test path passes the host itself as sender, so the status follows the value
                // directly and the running-id list is left untouched.
                CurrentStatus = newValue ? BoolValueEventArgs.True : BoolValueEventArgs.False;
            }
        }

        public override void InvokeTest(bool on)
        {
            NetworkStateFn(this, on ? LedValueEventArgs.On : LedValueEventArgs.Off);
        }

        public override void ConfigureFromMemento(EventModuleHost.EventModuleHostMemento memento, Event owner)
        {
            FunctionEventSourceHostMemento mem = memento as FunctionEventSourceHostMemento;
            if (mem != null)
            {
                m_modeFunction = mem.FunctionId;
                m_displayName = mem.DisplayName;
                m_ignoreRegular = mem.IgnoreRegular;
                // Build calls Destroy first, so the old controls are released before new ones are
                // created.
                Build();
            }
        }

        public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, Event owner)
        {
            FunctionEventSourceSettingsValueEventArgs funcEvtArgs = args as FunctionEventSourceSettingsValueEventArgs;
            if (funcEvtArgs != null)
            {
                m_modeFunction = funcEvtArgs.FunctionId;
                m_displayName = funcEvtArgs.DisplayName;
                m_ignoreRegular = funcEvtArgs.IgnoreRegular;
                Build();
            }
        }

        public override EventModuleHost.EventModuleHostMemento CreateMemento()
        {
            return new FunctionEventSourceHostMemento(m_eventRoutingId, m_parentRoutingId, m_modeFunction, m_displayName, m_ignoreRegular);
        }

        public override EventModuleSettingsValueEventArgs CollateEventArgs()
        {
            return new FunctionEventSourceSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, m_modeFunction, m_displayName, m_ignoreRegular);
        }

        [ProtoContract]
        public class FunctionEventSourceHostMemento : EventSourceHostMemento
        {
            /// <summary>
            /// The function id is stored as five separate fields under tags 1 to 5, and a null name
            /// stands for no function.
            /// </summary>
            [ProtoMember(1)]
            private readonly string name;
            [ProtoMember(2)]
            private readonly AssignerRegularity regularity;
            [ProtoMember(3)]
            private readonly int regular;
            [ProtoMember(4)]
            private readonly int index;
            [ProtoMember(5)]
            private readonly AssignerFunctionLocation location;
            [ProtoMember(6)]
            private readonly string displayName;
            [ProtoMember(7)]
            private readonly bool ignoreRegular;

            public FunctionEventSourceHostMemento() { }
            public FunctionEventSourceHostMemento(int eventRoutingId, int parentRoutingId, NetworkFunctionId functionId, string displayName, bool ignoreRegular)
                : base(eventRoutingId, parentRoutingId)
            {
                // A null function id is stored as a null name, NotSet regularity and location, and
                // zeros.
                name = (functionId == null) ? null : functionId.Name;
                regularity = (functionId == null) ? AssignerRegularity.NotSet : functionId.Regularity;
                regular = (functionId == null) ? 0 : functionId.Regular;
                index = (functionId == null) ? 0 : functionId.Index;
                location = (functionId == null) ? AssignerFunctionLocation.NotSet : functionId.Location;

                this.displayName = displayName;
                this.ignoreRegular = ignoreRegular;
            }
            public NetworkFunctionId FunctionId
            {
                get
                {
                    // A null name gives back a null id, so an unconfigured host round-trips as
                    // unconfigured.
                    return (name == null) ? null : new NetworkFunctionId(name, regularity, regular, index, location);
                }
            }

            public string DisplayName { get { return displayName; } }

            public bool IgnoreRegular { get { return ignoreRegular; } }
        }
    }
}
