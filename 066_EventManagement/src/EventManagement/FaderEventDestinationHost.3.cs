/*
 * Sends a stored gain value to fader gain functions whenever an event's boolean status is true.
 * Update destroys the previous controls, runs the base update, then assigns one
 * EventAssignerControl for each target regular. The target is just m_regular, or every regular of
 * the regularity when m_ignoreRegular is set. Regulars below the regularity's minimum are skipped,
 * and so is everything when the regularity is zero. Fire sends the gain to every held control.
 * Configuration from a memento or settings args overwrites all fields and then requests an update.
 */
using ProtoBuf;
using PRIRORA.AssignerLib;
using PRIRORA.EventManagement;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.Severity;
using System;
using System.Collections.Generic;

namespace EventManagement
{
    internal class FaderEventDestinationHost : EventDestinationHost
    {
        private const string TypeName = "FaderEventDestinationHost";

        protected AssignerRegularity m_regularity;

        protected int m_regular;

        /// <summary>
        /// When true, the host targets all regulars of the regularity instead of only m_regular.
        /// </summary>
        protected bool m_ignoreRegular;

        /// <summary>
        /// Chooses the function name: 0 gives "FaderGain", and any other index n gives "FaderGain"
        /// followed by n+1.
        /// </summary>
        protected int m_faderIndex;

        protected FaderDestinationOption m_option;

        protected Dictionary<NetworkFunctionId, EventAssignerControl> m_controls = new Dictionary<NetworkFunctionId, EventAssignerControl>();

        /// <summary>
        /// Gain sent on each Fire; it stays at its initial value until a memento or settings args
        /// supply another.
        /// </summary>
        private double m_gainValue = -85;

        public FaderEventDestinationHost(int eventRoutingId, int parentRoutingId, SeverityTraceSource trace) : base(eventRoutingId, parentRoutingId, trace)
        {
            m_option = (FaderDestinationOption)1;
        }

        protected override string DebugTracableTypeName
        {
            get
            {
                return TypeName;
            }
        }

        protected override void Update()
        {
            Destroy();
            base.Update();
            IEnumerable<int> regulars;
            if (!m_ignoreRegular)
            {
                IEnumerable<int> single = new [] { m_regular };
                regulars = single;
            }
            else
            {
                regulars = AssignerRegularityHelper.AllRegulars(m_regularity);
            }
            // A regularity of zero fails the check below for every regular, so no control is
            // created.
            foreach (var regular in regulars)
            {
                if (m_regularity != 0 && regular >= AssignerRegularityHelper.Min(m_regularity))
                {
                    // Example: m_faderIndex 0 targets "FaderGain", and m_faderIndex 2 targets
                    // "FaderGain3".
                    NetworkFunctionId functionId = new NetworkFunctionId("FaderGain" + ((m_faderIndex != 0) ? (m_faderIndex + 1).ToString() : string.Empty), m_regularity, regular, 0, (AssignerFunctionLocation)1);
                    // The id joins the type name and the regular, so regular 4 gives
                    // "FaderEventDestinationHost4".
                    EventAssignerControl control = new EventAssignerControl(new ControlId(TypeName + regular.ToString(), (AssignerRegularity)22, m_eventRoutingId, m_parentRoutingId));
                    Assigner.TheAssigner.AssignById(control, functionId, (AssignerFunctionLocation)1);
                    // Add throws on a duplicate function id. The map is emptied at the start of
                    // Update, and each regular yields its own id as long as the regular sequence
                    // repeats no value.
                    m_controls.Add(functionId, control);
                }
            }
        }

        public override void Destroy()
        {
            foreach (var control in m_controls.Values)
            {
                control.PrepareForDestroy();
            }
            m_controls.Clear();
            base.Destroy();
        }

        /// <summary>
        /// Only a true status sends the gain. A false or non-boolean status sends nothing, so no
        /// other value is sent when the event ends. forceStatusArgs overrides CurrentStatus when
        /// given.
        /// </summary>
        protected override void Fire(EventArgs forceStatusArgs = null)
        {
            var status = (forceStatusArgs ?? CurrentStatus) as BoolValueEventArgs;
            if ((object)status != null && status.BoolValue)
            {
                foreach (var entry in m_controls)
                {
                    entry.Value.Send(new RealValueEventArgs(m_gainValue));
                }
            }
        }

        /// <summary>
        /// All six fields are overwritten and an update is requested even if nothing changed; other
        /// memento types are ignored.
        /// </summary>
        public override void ConfigureFromMemento(EventModuleHost.EventModuleHostMemento memento, Event owner)
        {
            var faderMemento = memento as FaderEventDestinationHostMemento;
            if ((object)faderMemento != null)
            {
                m_regularity = faderMemento.Regularity;
                m_regular = faderMemento.Regular;
                m_ignoreRegular = faderMemento.IgnoreRegular;
                m_faderIndex = faderMemento.FaderIndex;
                m_gainValue = faderMemento.GainValue;
                m_option = faderMemento.Option;
                UpdateIfAllowed();
            }
        }

        public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, Event owner)
        {
            base.ConfigureFromEventArgs(args, owner);
            var faderArgs = args as FaderEventDestinationSettingsValueEventArgs;
            if ((object)faderArgs != null)
            {
                m_regularity = faderArgs.Regularity;
                m_regular = faderArgs.Regular;
                m_ignoreRegular = faderArgs.IgnoreRegular;
                m_faderIndex = faderArgs.FaderIndex;
                m_gainValue = faderArgs.GainValue;
                m_option = faderArgs.Option;
                UpdateIfAllowed();
            }
        }

        public override EventModuleHost.EventModuleHostMemento CreateMemento()
        {
            return new FaderEventDestinationHostMemento(m_eventRoutingId, m_parentRoutingId, m_regularity, m_regular, m_ignoreRegular, m_faderIndex, m_gainValue, m_option);
        }

        public override EventModuleSettingsValueEventArgs CollateEventArgs()
        {
            return new FaderEventDestinationSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, IsEnabled, CurrentStatusBool, m_regularity, m_regular, m_ignoreRegular, m_faderIndex, m_gainValue, m_option);
        }

        /// <summary>
        /// ProtoMember tags 1 to 6 map the six settings, and the empty constructor is there for
        /// deserialization.
        /// </summary>
        [ProtoContract]
        public class FaderEventDestinationHostMemento : EventDestinationHostMemento
        {
            [ProtoMember(1)]
            private readonly AssignerRegularity m_regularity;

            [ProtoMember(2)]
            private readonly int m_regular;

            [ProtoMember(3)]
            private readonly bool m_ignoreRegular;

            [ProtoMember(4)]
            private readonly int m_faderIndex;

            [ProtoMember(5)]
            private readonly double m_gainValue;

            [ProtoMember(6)]
            private readonly FaderDestinationOption m_option;

            public FaderEventDestinationHostMemento()
            {
            }

            public FaderEventDestinationHostMemento(int eventRoutingId, int parentRoutingId, AssignerRegularity regularity, int regular, bool ignoreRegular, int faderIndex, double gainValue, FaderDestinationOption option) : base(eventRoutingId, parentRoutingId)
            {
                m_regularity = regularity;
                m_regular = regular;
                m_ignoreRegular = ignoreRegular;
                m_faderIndex = faderIndex;
                m_gainValue = gainValue;
                m_option = option;
            }

            public AssignerRegularity Regularity
            {
                get { return m_regularity; }
            }

            public int Regular
            {
                get { return m_regular; }
            }

            public bool IgnoreRegular
            {
                get { return m_ignoreRegular; }
            }

            public int FaderIndex
            {
                get { return m_faderIndex; }
            }

            public double GainValue
            {
                get { return m_gainValue; }
            }

            public FaderDestinationOption Option
            {
                get { return m_option; }
            }
        }
    }
}
