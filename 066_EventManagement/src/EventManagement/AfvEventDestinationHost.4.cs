/*
 * Binds an event destination to one global "AFVFire" assigner function and, when the event fires,
 * sends that function a switch press followed by a release. Settings arrive through a memento or
 * settings args; both set the invert flag and then call SetFunction, which rebuilds only when the
 * regularity or regular number changes. Build always tears down first, so the dictionary holds at
 * most one control at a time. The nested memento carries the same three settings for protobuf-net
 * serialization.
 */
using System.Collections.Generic;
using ProtoBuf;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.EventManagement;

using PRIRORA.AssignerLib;

using PRIRORA.NetworkTypes.Events;

namespace EventManagement
{
    internal class AfvEventDestinationHost : EventDestinationHost
    {
        /// <summary>
        /// Joined with the regular number to form the control id, so regular 5 gives
        /// "AfvEventDestinationHost5".
        /// </summary>
        private const string ControlIdPrefix = "AfvEventDestinationHost";

        /// <summary>
        /// NONE means no function is bound: Build then creates no control and Fire sends nothing.
        /// </summary>
        protected AssignerRegularity m_regularity;

        protected int m_regular;

        /// <summary>
        /// Read on every Fire, so a change takes effect without a rebuild.
        /// </summary>
        bool m_inverted;

        /// <summary>
        /// Filled by Build and emptied by Destroy; Fire sends to every control held here.
        /// </summary>
        protected Dictionary<NetworkFunctionId, EventAssignerControl> m_assigners = new Dictionary<NetworkFunctionId, EventAssignerControl>();

        public AfvEventDestinationHost(int eventRoutingId, int parentRoutingId, SeverityTraceSource traceSource) 
            : base(eventRoutingId, parentRoutingId, traceSource)
        {
        }

        public AssignerRegularity Regularity => m_regularity;

        public int Regular => m_regular;

        public override void Build()
        {
            // Clearing the old controls first keeps the Add below from meeting a key left over
            // from an earlier Build.
            Destroy();
            base.Build();
            if (m_regularity != AssignerRegularity.NONE)
            {
                // A single-element array, so the loop runs once and creates one control.
                var regulars = new int[] {m_regular};
                foreach(var regular in regulars)
                {
                    var functionId = new NetworkFunctionId("AFVFire", m_regularity, regular, 0, AssignerFunctionLocation.GLOBAL);
                    var control = new EventAssignerControl(new ControlId(ControlIdPrefix + regular, AssignerRegularity.EVENT_MODULE, m_eventRoutingId, m_parentRoutingId));
                    Assigner.TheAssigner.AssignById(control, functionId, AssignerFunctionLocation.GLOBAL);
                    m_assigners.Add(functionId, control);
                }
            }
        }

        public override void Destroy()
        {
            foreach (var assigner in m_assigners.Values)
            {
                // Each control is prepared for teardown before the dictionary drops it.
                assigner.PrepareForDestroy();
            }
            m_assigners.Clear();
            base.Destroy();
        }

        public void SetFunction(AssignerRegularity assignerRegularity, int regular)
        {
            // If only the invert flag changed, this returns early; the new flag still applies
            // because Fire reads m_inverted directly.
            if (this.m_regularity == assignerRegularity && this.m_regular == regular) return;
            
            m_regular = regular;
            this.m_regularity = assignerRegularity;
            Build();
        }

        public override void ConfigureFromMemento(EventModuleHost.EventModuleHostMemento memento, Event owner)
        {
            AfvEventDestinationHostMemento from = memento as AfvEventDestinationHostMemento;
            if (from != null)
            {
                // Set before SetFunction, because SetFunction may return without doing anything.
                m_inverted = from.Inverted;
                SetFunction(from.Regularity, from.Regular);
            }
        }

        public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, Event owner)
        {
            var afvEventDestinationSettingsValueEventArgs = args as AfvEventDestinationSettingsValueEventArgs;
            if (afvEventDestinationSettingsValueEventArgs != null)
            {
                m_inverted = afvEventDestinationSettingsValueEventArgs.Inverted;
                SetFunction(afvEventDestinationSettingsValueEventArgs.Regularity, afvEventDestinationSettingsValueEventArgs.Regular);
            }
        }

        public override EventModuleHost.EventModuleHostMemento CreateMemento()
        {
            return new AfvEventDestinationHostMemento(
                m_eventRoutingId,
                m_parentRoutingId,
                m_regularity,
                m_regular,
                m_inverted
            );
        }

        public override EventModuleSettingsValueEventArgs CollateEventArgs()
        {
            return new AfvEventDestinationSettingsValueEventArgs(
                m_eventRoutingId, 
                this.m_parentRoutingId,
                m_regularity, 
                m_regular,
                m_inverted
            );
        }

        /// <summary>
        /// Keeps the invert flag but resets the function to NONE and 0, so a host configured from
        /// these args builds no assigner.
        /// </summary>
        public override EventModuleSettingsValueEventArgs CollateEventArgsForDuplication()
        {
            return new AfvEventDestinationSettingsValueEventArgs(
                m_eventRoutingId, 
                this.m_parentRoutingId,
                AssignerRegularity.NONE, 
                0,
                m_inverted
            );
        }

        protected override void Fire()
        {
            // Status of any other type is ignored and nothing is sent.
            if (CurrentStatus is BoolValueEventArgs)
            {
                var on = (CurrentStatus as BoolValueEventArgs).BoolValue;
                if (m_inverted)
                {
                    on = !on;
                }
                foreach (var assigner in m_assigners)
                {
                    // A true status (after inversion) sends On, a false one Off; inverted with a
                    // true status therefore sends Off.
                    assigner.Value.Send(on ? SwitchValueEventArgs.On : SwitchValueEventArgs.Off);
                    assigner.Value.Send(SwitchValueEventArgs.Release);
                }
            }
        }

        /// <summary>
        /// ProtoMember numbers are wire tags; changing them stops previously serialized mementos
        /// from reading back correctly.
        /// </summary>
        [ProtoContract]
        public class AfvEventDestinationHostMemento : EventDestinationHostMemento
        {
            [ProtoMember(1)]
            private readonly AssignerRegularity regularity;

            [ProtoMember(2)]
            private readonly int regular;

            [ProtoMember(3)]
            private readonly bool inverted;

            /// <summary>
            /// Parameterless constructor used when protobuf-net creates the memento during
            /// deserialization.
            /// </summary>
            public AfvEventDestinationHostMemento()
            {
            }

            public AfvEventDestinationHostMemento(int eventRoutingId, int parentRoutingId, AssignerRegularity regularity, int regular, bool inverted) : base(eventRoutingId, parentRoutingId)
            {
                this.regularity = regularity;
                this.regular = regular;
                this.inverted = inverted;
            }

            public AssignerRegularity Regularity => regularity;

            public int Regular => regular;

            public bool Inverted => inverted;
        }
    }
}
