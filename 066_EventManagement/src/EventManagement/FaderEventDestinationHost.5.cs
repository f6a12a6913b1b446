/*
 * Turns a boolean event status into a fader gain command: when the status becomes true, the
 * configured gain is sent as a real value through assigner controls bound to "FaderGain"
 * functions. Settings arrive either as a stored memento or as settings event args. Both paths copy
 * the same six fields and then call Build, which releases the old controls and assigns one new
 * control per selected regular. CreateMemento and CollateEventArgs export those fields again, so
 * the memento class below must carry every field the host restores.
 */
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.EventManagement;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using ProtoBuf;

namespace EventManagement
{
    class FaderEventDestinationHost : PRIRORA.EventManagement.EventDestinationHost
    {

        #region Protected Members

        private const string TypeName = "FaderEventDestinationHost";
        /// <summary>
        /// Regularity of the target function; None stops Build from creating any control.
        /// </summary>
        protected AssignerRegularity m_regularity;
        /// <summary>
        /// The single regular targeted when m_ignoreRegular is false.
        /// </summary>
        protected int m_regular;
        /// <summary>
        /// When true, Build targets every regular of m_regularity instead of m_regular alone.
        /// </summary>
        protected bool m_ignoreRegular = false;
        /// <summary>
        /// Zero-based suffix rule: 0 produces the name "FaderGain", 1 produces "FaderGain2", 2
        /// produces "FaderGain3".
        /// </summary>
        protected int m_faderIndex = 0;
        /// <summary>
        /// One control per assigned function id. Build fills it, Destroy empties it, and Fire sends
        /// to every entry.
        /// </summary>
        protected Dictionary<NetworkFunctionId, EventAssignerControl> m_assignerControls = new Dictionary<NetworkFunctionId, EventAssignerControl>();
        /// <summary>
        /// Gain sent by Fire; this default holds until a memento or settings args supply a value.
        /// </summary>
        private double m_gainValue = -85;
        protected FaderDestinationOption m_option;

        #endregion

        #region Construction / Destruction

        public FaderEventDestinationHost(int eventRoutingId, int parentRoutingId, SeverityTraceSource traceSource)
            : base(eventRoutingId, parentRoutingId, traceSource)
        {
            m_option = FaderDestinationOption.SetToValue;
        }

        #endregion

        protected override string DebugTracableTypeName
        {
            get
            {
                return TypeName;
            }
        }

        public override void Build()
        {
            // Destroy runs first so that controls from an earlier configuration are released and
            // the dictionary is empty; otherwise Add would throw on a function id that was already
            // present.
            Destroy();
            base.Build();

            IEnumerable<int> allRegulars;
            if (!m_ignoreRegular)
            {
                allRegulars = new int[] { m_regular };
            }
            else
            {
                // With ignore on, m_regular is disregarded and the helper's full set of regulars
                // for the regularity is used.
                allRegulars = AssignerRegularityHelper.AllRegulars(m_regularity);
            }

            foreach (int r in allRegulars)
            {
                // Regulars below the regularity's minimum are skipped, and a None regularity
                // yields no controls at all, leaving Fire with nothing to send.
                if (m_regularity != AssignerRegularity.None &&
                    r >= AssignerRegularityHelper.Min(m_regularity))
                {
                    // Example: fader index 2 and regular 5 give the function "FaderGain3" at
                    // regular 5, index 0, in the Layout location.
                    NetworkFunctionId functionId = new NetworkFunctionId("FaderGain" + ((m_faderIndex == 0) ? "" : (m_faderIndex + 1).ToString()),
                                                                     m_regularity,
                                                                     r,
                                                                     0,
                                                                     AssignerFunctionLocation.Layout);

                    // The control is named after the type plus the regular, e.g.
                    // "FaderEventDestinationHost5", and carries this event's and the parent's
                    // routing ids.
                    EventAssignerControl control = new EventAssignerControl(new ControlId(TypeName + r,
                                                                                     AssignerRegularity.Named,
                                                                                     m_eventRoutingId,
                                                                                   m_parentRoutingId));
                    Assigner.TheAssigner.AssignById(control, functionId, AssignerFunctionLocation.Layout);
                    // Keyed by function id, so the same id appearing twice in one build would make
                    // Add throw.
                    m_assignerControls.Add(functionId, control);
                }
            }
        }

        public override void Destroy()
        {
            // Each control is prepared for destruction before Clear drops the references.
            foreach (EventAssignerControl assigner in m_assignerControls.Values)
            {
                assigner.PrepareForDestroy();
            }
            m_assignerControls.Clear();
            base.Destroy();
        }

        protected override void Fire()
        {
            // Only a true boolean status acts; a false or non-boolean status sends nothing, so the
            // fader keeps whatever level it has.
            if (CurrentStatus is BoolValueEventArgs &&
                (CurrentStatus as BoolValueEventArgs).BoolValue == true)
            {
                foreach (KeyValuePair<NetworkFunctionId, EventAssignerControl> a in m_assignerControls)
                {
                    // Every assigned control gets its own new RealValueEventArgs carrying the same
                    // gain.
                    a.Value.Send(new RealValueEventArgs(m_gainValue));
                }
            }
        }

        public override void ConfigureFromMemento(EventModuleHost.EventModuleHostMemento memento, Event owner)
        {
            // Mementos of any other type are ignored; unlike ConfigureFromEventArgs, this path
            // does not call the base method first.
            FaderEventDestinationHostMemento m = memento as FaderEventDestinationHostMemento;
            if (m != null)
            {
                m_regularity = m.Regularity;
                m_regular = m.Regular;
                m_ignoreRegular = m.IgnoreRegular;
                m_faderIndex = m.FaderIndex;
                m_gainValue = m.GainValue;
                m_option = m.Option;
                // Rebuilding is needed because regularity, regular, ignore flag and fader index
                // decide which functions the controls are bound to.
                Build();
            }
        }

        public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, Event owner)
        {
            // Base settings are applied before the fader fields; args of another type stop after
            // this call.
            base.ConfigureFromEventArgs(args, owner);
            FaderEventDestinationSettingsValueEventArgs a = args as FaderEventDestinationSettingsValueEventArgs;
            if (a != null)
            {
                m_regularity = a.Regularity;
                m_regular = a.Regular;
                m_ignoreRegular = a.IgnoreRegular;
                m_faderIndex = a.FaderIndex;
                m_gainValue = a.GainValue;
                m_option = a.Option;
                Build();
            }
        }

        public override EventModuleHost.EventModuleHostMemento CreateMemento()
        {
            // Argument order must match the memento constructor, which stores each value into the
            // protobuf fields below.
            return new FaderEventDestinationHostMemento(m_eventRoutingId, m_parentRoutingId, m_regularity, m_regular, m_ignoreRegular, m_faderIndex
                                                     , m_gainValue, m_option);
        }
        public override EventModuleSettingsValueEventArgs CollateEventArgs()
        {
            // Besides the stored fields, reports the current enabled state and boolean status.
            return new FaderEventDestinationSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, IsEnabled, CurrentStatusBool, m_regularity,
                                                                   m_regular, m_ignoreRegular, m_faderIndex, m_gainValue
                                                                   , m_option);
        }

        /// <summary>
        /// Serialized with protobuf-net. The ProtoMember numbers identify each field in stored
        /// data, so changing or reusing a number would stop earlier mementos from reading back
        /// correctly.
        /// </summary>
        [ProtoContract]
        public class FaderEventDestinationHostMemento : EventDestinationHost.EventDestinationHostMemento
        {
            #region Private Attributes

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

            #endregion

            #region Construction / Destruction

            /// <summary>
            /// Parameterless constructor that protobuf-net uses to create the instance during
            /// deserialization.
            /// </summary>
            public FaderEventDestinationHostMemento()
            {
            }

            public FaderEventDestinationHostMemento(int eventRoutingId, int parentRoutingId, AssignerRegularity regularity, int regular, bool ignoreRegular, int faderIndex,
                                            double gainValue, FaderDestinationOption option)
                : base(eventRoutingId, parentRoutingId)
            {
                m_regularity = regularity;
                m_regular = regular;
                m_ignoreRegular = ignoreRegular;
                m_faderIndex = faderIndex;
                m_gainValue = gainValue;
                m_option = option;
            }
            #endregion

            #region Public Properties

            public AssignerRegularity Regularity
            {
                get
                {
                    return m_regularity;
                }
            }
            public int Regular
            {
                get
                {
                    return m_regular;
                }
            }
            public bool IgnoreRegular
            {
                get
                {
                    return m_ignoreRegular;
                }
            }
            public int FaderIndex
            {
                get
                {
                    return m_faderIndex;
                }
            }
            public double GainValue
            {
                get
                {
                    return m_gainValue;
                }
            }
            public FaderDestinationOption Option
            {
                get
                {
                    return m_option;
                }
            }

            #endregion
        }
    }
}
