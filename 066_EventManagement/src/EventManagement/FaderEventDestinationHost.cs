/*
 * Routes a boolean event to fader gain functions: when the event's status is true, it sends a
 * fixed gain value to one or more assigned fader gain inputs. Update builds one
 * EventAssignerControl per selected regular, assigns it through Assigner.TheAssigner to a
 * FaderGain function id and records the pair in controls. Fire sends to every stored control, and
 * Destroy releases them. Settings arrive from a memento or from settings event args, and both
 * paths end in UpdateIfAllowed. CreateMemento and CollateEventArgs write the same fields back out.
 */
using System;
using System.Collections.Generic;

using ProtoBuf;

using PRIRORA.AssignerLib;

using PRIRORA.EventManagement;

using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.Severity;

using TraceSource = System.Diagnostics.TraceSource;
using TraceEventType = System.Diagnostics.TraceEventType;

namespace EventManagement
{
    internal class FaderEventDestinationHost : EventDestinationHost
    {
        #region Members
        private const string TypeName = "FaderEventDestinationHost";

        /// <summary>
        /// Regularity and regular together select which instances get a control; when ignoreRegular
        /// is set, regular is not read and every value from AllRegulars is used instead.
        /// </summary>
        protected AssignerRegularity regularity;
        protected int regular;
        protected bool ignoreRegular;

        protected int faderIndex;
        /// <summary>
        /// Gain carried by every value Fire sends; -85 holds only until a memento or settings args
        /// replace it.
        /// </summary>
        private double gainValue = -85d;

        protected FaderDestinationOption option;
        protected Dictionary<NetworkFunctionId, EventAssignerControl> controls = new Dictionary<NetworkFunctionId, EventAssignerControl>();
        #endregion
        #region Ctors

        public FaderEventDestinationHost(int eventRoutingId, int parentRoutingId, SeverityTraceSource traceSource) : base(eventRoutingId, parentRoutingId, traceSource)
        {
            option = FaderDestinationOption.Relative;
        }
        #endregion
        #region Properties

        protected override string DebugTracableTypeName
        {
            get { return TypeName; }
        }
        #endregion
        #region Methods

        protected override void Update()
        {
            // Releases every control from the previous Update and empties controls, so assignments
            // from old settings do not linger when the new set is built.
            Destroy();

            base.Update();
            
            // The cast lets the conditional choose between the AllRegulars sequence and a
            // one-element array holding the configured regular.
            IEnumerable<int> regularIds = ignoreRegular ? regularity.AllRegulars() : (IEnumerable<int>) new[] { regular };
            foreach (int regularId in regularIds)
            {
                // No control is made when regularity is Nothing or the id is below
                // regularity.Min(); for example, a regular of 0 under a regularity whose Min is 1
                // leaves controls empty.
                if (regularity != AssignerRegularity.Nothing && regularId >= regularity.Min())
                {
                    // Name suffix: faderIndex 0 gives "FaderGain", 1 gives "FaderGain2" and 2
                    // gives "FaderGain3"; the function index is always 0 and the location always
                    // Input.
                    NetworkFunctionId functionId = new NetworkFunctionId("FaderGain" + (faderIndex == 0 ? "" : (faderIndex + 1).ToString()),
                        regularity, regularId, 0, AssignerFunctionLocation.Input);

                    // The control id joins TypeName and the regular, so regular 3 gives
                    // "FaderEventDestinationHost3", and it carries this host's event and parent
                    // routing ids.
                    EventAssignerControl control = new EventAssignerControl(new ControlId(TypeName + regularId.ToString(), AssignerRegularity.AssignToEngine, m_eventRoutingId, m_parentRoutingId));
                    Assigner.TheAssigner.AssignById(control, functionId);
                    controls.Add(functionId, control);
                }
            }
        }

        public override void Destroy()
        {
            foreach (EventAssignerControl control in controls.Values)
            {
                // Each control is prepared for destruction before the dictionary drops its
                // reference to it.
                control.PrepareForDestroy();
            }

            controls.Clear();

            base.Destroy();
        }

        protected override void Fire(EventArgs forceStatusArgs = null)
        {
            // A forced status takes precedence over CurrentStatus, and only a BoolValueEventArgs
            // whose value is true sends anything; false or any other args type returns with no
            // output.
            if (!((forceStatusArgs ?? CurrentStatus) is BoolValueEventArgs bv && bv.BoolValue))
                return;

            foreach (KeyValuePair<NetworkFunctionId, EventAssignerControl> kvp in controls)
            {
                // Every assigned control receives the same gain; for example, with three regulars
                // selected, three RealValueEventArgs carrying gainValue are sent.
                kvp.Value.Send(new RealValueEventArgs(this.gainValue));
            }
        }

        public override void ConfigureFromMemento(EventModuleHost.EventModuleHostMemento memento, Event owner, bool isFromFileImport)
        {
            // A memento of any other type is ignored and leaves the current settings and controls
            // untouched.
            if (memento is FaderEventDestinationHostMemento settings)
            {
                this.regularity = settings.Regularity;
                this.regular = settings.Regular;
                this.ignoreRegular = settings.IgnoreRegular;
                this.faderIndex = settings.FaderIndex;
                this.gainValue = settings.GainValue;
                this.option = settings.Option;

                // Called only after all six fields are set, so any rebuild it triggers works from
                // the complete new configuration.
                UpdateIfAllowed();
            }
        }

        public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, Event owner)
        {
            // Base settings are applied first; the fader fields follow only when the args are of
            // the fader settings type.
            base.ConfigureFromEventArgs(args, owner);

            if (args is FaderEventDestinationSettingsValueEventArgs eventSettings)
            {
                this.regularity = eventSettings.Regularity;
                this.regular = eventSettings.Regular;
                this.ignoreRegular = eventSettings.IgnoreRegular;
                this.faderIndex = eventSettings.FaderIndex;
                this.gainValue = eventSettings.GainValue;
                this.option = eventSettings.Option;

                UpdateIfAllowed();
            }
        }

        public override EventModuleHost.EventModuleHostMemento CreateMemento()
        {
            // Arguments follow the memento constructor's parameter order, which is how
            // ConfigureFromMemento later gets the same values back.
            return new FaderEventDestinationHostMemento(m_eventRoutingId, m_parentRoutingId, regularity, regular, ignoreRegular, faderIndex, gainValue, option);
        }

        public override EventModuleSettingsValueEventArgs CollateEventArgs()
        {
            // Adds the enabled flag and the current boolean status to the persisted fields, so the
            // reported settings include the host's live state.
            return new FaderEventDestinationSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, IsEnabled, CurrentStatusBool, regularity, regular, ignoreRegular, faderIndex, gainValue, option);
        }
        #endregion
        #region Types

        /// <summary>
        /// Memento for object settings.
        /// </summary>
        [ProtoContract]
        public class FaderEventDestinationHostMemento : EventDestinationHostMemento
        {
            /// <summary>
            /// ProtoMember numbers are the protobuf wire tags; renumbering or reusing them would
            /// make mementos saved earlier load into the wrong fields.
            /// </summary>
            [ProtoMember(1)]
            readonly AssignerRegularity regularity;
            [ProtoMember(2)]
            readonly int regular;
            [ProtoMember(3)]
            readonly bool ignoreRegular;

            [ProtoMember(4)]
            readonly int faderIndex;

            [ProtoMember(5)]
            readonly double gainValue;
            
            [ProtoMember(6)]
            readonly FaderDestinationOption option;

            // Default ctor is required by ProtoBuf.
            public FaderEventDestinationHostMemento() : base() {}

            public FaderEventDestinationHostMemento(int eventRoutingId, int parentRoutingId, AssignerRegularity regularity, int regular, bool ignoreRegular, int faderIndex, 
                double gainValue, FaderDestinationOption option) : base(eventRoutingId, parentRoutingId)
            {
                this.regularity = regularity;
                this.regular = regular;
                this.ignoreRegular = ignoreRegular;
                this.faderIndex = faderIndex;
                this.gainValue = gainValue;
                this.option = option;
            }

            public AssignerRegularity Regularity
            {
                get { return regularity; }
            }

            public int Regular
            {
                get { return regular; }
            }

            public bool IgnoreRegular
            {
                get { return ignoreRegular; }
            }

            public int FaderIndex
            {
                get { return faderIndex; }
            }

            public double GainValue
            {
                get { return gainValue; }
            }

            public FaderDestinationOption Option
            {
                get { return option; }
            }
        }
        #endregion
    }
}
