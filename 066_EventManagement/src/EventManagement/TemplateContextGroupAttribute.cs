/*
 * Binds a network function to event status through the Assigner. Build creates one
 * EventAssignerControl for the configured function id, or one for every regular of its regularity,
 * assigns each one and keeps it in lockList. Destroy prepares every control for destruction and
 * empties the list. Fire turns a boolean status into switch values, sent to every control
 * according to the configured option. Restoring from a memento or settings args replaces the
 * function id, display name, option and regular flag, then rebuilds. The memento stores the
 * function id as separate fields rather than as an object.
 */
using System.Collections.Generic;

using PRIRORA.EventManagement;
using static PRIRORA.EventManagement.EventModuleHost;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.Severity;
using PRIRORA.AssignerLib;

namespace EventManagement
{
    internal class TemplateContextGroupAttribute : EventDestinationHost
    {
        /// <summary>
        /// A regular number is appended to form each control's id, for example regular 3 gives
        /// "FunctionEventDestinationHost3".
        /// </summary>
        private const string ControlIdPrefix = "FunctionEventDestinationHost";

        /// <summary>
        /// Function to bind. If it is null, or its regularity or location is None, Build creates no
        /// controls.
        /// </summary>
        protected NetworkFunctionId variablePosition = null;
        /// <summary>
        /// Only stored and passed on to the memento and settings args. Build and Fire do not read
        /// it.
        /// </summary>
        protected string optionsCount = null;
        /// <summary>
        /// Chooses how Fire maps status to switch values. Press is the default.
        /// </summary>
        protected FunctionDestinationOption lineToken = FunctionDestinationOption.Press;
        /// <summary>
        /// When true, Build binds every regular of the function's regularity rather than only its
        /// own regular.
        /// </summary>
        protected bool variableList = false;

        /// <summary>
        /// Filled by Build and emptied by Destroy. Dictionary.Add throws on an existing key, so
        /// Build depends on Destroy having cleared it first.
        /// </summary>
        protected Dictionary<NetworkFunctionId, EventAssignerControl> lockList = new Dictionary<NetworkFunctionId, EventAssignerControl>();

        public TemplateContextGroupAttribute(int destinationHostId, int eventRoutingId, SeverityTraceSource traceSource)
            : base(destinationHostId, eventRoutingId, traceSource)
        {
        }

        public override void Build()
        {
            // Clears the earlier controls, so Add below never meets a key left over from the
            // previous Build.
            Destroy();
            base.Build();

            if (variablePosition != null 
                && variablePosition.Regularity != AssignerRegularity.None
                && variablePosition.Location != AssignerFunctionLocation.None)
            {
                int regular = variablePosition.Regular;
                // For example, with variableList false and regular 2, only regular 2 is bound.
                // With it true, every value from AllRegulars is bound.
                IEnumerable<int> regulars = variableList ? variablePosition.Regularity.AllRegulars() : new int[] { regular };
                foreach (int newRegular in regulars)
                {
                    // Each per-regular id copies the name, regularity, index and location and
                    // changes only the regular.
                    NetworkFunctionId id = variableList ? new NetworkFunctionId(variablePosition.Name, variablePosition.Regularity, newRegular, variablePosition.Index, variablePosition.Location) : variablePosition;
                    // Every control id uses the Outline regularity and this host's two routing
                    // ids, so the controls differ only by the regular in their name.
                    var assignerControl = new EventAssignerControl(new ControlId(ControlIdPrefix + newRegular, AssignerRegularity.Outline, m_eventRoutingId, m_parentRoutingId));
                    Assigner.TheAssigner.AssignById(assignerControl, id, variablePosition.Location);
                    lockList.Add(id, assignerControl);
                }
            }
        }

        public override void Destroy()
        {
            foreach (var assignerControl in lockList.Values)
            {
                // Each control is prepared for destroy before the list drops it.
                assignerControl.PrepareForDestroy();
            }

            lockList.Clear();

            base.Destroy();
        }

        protected override void Fire()
        {
            if (CurrentStatus is BoolValueEventArgs)
            {
                bool value = (CurrentStatus as BoolValueEventArgs).BoolValue;

                // Press follows the value and Release sends its opposite. The remaining three
                // options act only on true, and any other option, including Update, sends nothing.
                // For example, Release with a true value sends Off to every control.
                switch (lineToken)
                {
                    default:
                        break;
                    case FunctionDestinationOption.Press:
                        SetSwitch(value);
                        break;
                    case FunctionDestinationOption.Release:
                        SetSwitch(!value);
                        break;
                    case FunctionDestinationOption.SplitRegistry:
                        if (value)
                            PressAndRelease();
                        break;
                    case FunctionDestinationOption.TestConnection:
                        if (value)
                            SwitchOn();
                        break;
                    case FunctionDestinationOption.SelectDialog:
                        if (value)
                            SwitchOff();
                        break;
                }
            }
        }

        public override void ConfigureFromMemento(EventModuleHostMemento memento, Event owner)
        {
            OptionsDesignerGroupAttribute funcdestMemento = memento as OptionsDesignerGroupAttribute;
            if (funcdestMemento != null)
            {
                variablePosition = funcdestMemento.DisableOutline;
                optionsCount = funcdestMemento.JoinQueue;
                lineToken = funcdestMemento.FindDirectory;
                variableList = funcdestMemento.AddToolbar;
                // Rebuilds so that the controls match the restored function id and regular flag.
                Build();
            }
        }

        public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, Event owner)
        {
            FunctionEventDestinationSettingsValueEventArgs funcdestargs = args as FunctionEventDestinationSettingsValueEventArgs;
            if (funcdestargs != null)
            {
                variablePosition = funcdestargs.FunctionId;
                optionsCount = funcdestargs.DisplayName;
                lineToken = funcdestargs.Option;
                variableList = funcdestargs.IgnoreRegular;
                // Same rebuild as the memento path, using the settings args.
                Build();
            }
        }

        public override EventModuleHostMemento CreateMemento()
        {
            return new OptionsDesignerGroupAttribute(m_eventRoutingId, m_parentRoutingId, variablePosition, optionsCount, lineToken, variableList);
        }

        public override EventModuleSettingsValueEventArgs CollateEventArgs()
        {
            return new FunctionEventDestinationSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, variablePosition, optionsCount, lineToken, variableList);
        }

        private void PressAndRelease()
        {
            foreach (KeyValuePair<NetworkFunctionId, EventAssignerControl> pair in lockList)
            {
                // PrePress, Press and Release are sent in that order to one control before the
                // next control receives any.
                pair.Value.Send(SwitchValueEventArgs.PrePress);
                pair.Value.Send(SwitchValueEventArgs.Press);
                pair.Value.Send(SwitchValueEventArgs.Release);
            }
        }

        private void SwitchOn()
        {
            foreach (KeyValuePair<NetworkFunctionId, EventAssignerControl> pair in lockList)
            {
                pair.Value.Send(SwitchValueEventArgs.On);
            }
        }

        private void SwitchOff()
        {
            foreach (KeyValuePair<NetworkFunctionId, EventAssignerControl> pair in lockList)
            {
                pair.Value.Send(SwitchValueEventArgs.Off);
            }
        }

        private void SetSwitch(bool on)
        {
            if (on)
                SwitchOn();
            else
                SwitchOff();
        }

        public override void UpdateData(int oldMajorVersion, int oldMinorVersion)
        {
            // transition from 1.1 to 1.2
            if ((oldMajorVersion < 1 || (oldMajorVersion == 1 && oldMinorVersion <= 1)) &&
                lineToken == FunctionDestinationOption.Update)
            {
                // Older saved data using Update now maps to SplitRegistry, which Fire handles as a
                // press and release on true.
                lineToken = FunctionDestinationOption.SplitRegistry;
            }
        }

        /// <summary>
        /// OptionsDesignerGroupAttribute Function destination memento.
        /// </summary>
        [ProtoBuf.ProtoContract]
        public class OptionsDesignerGroupAttribute : EventDestinationHostMemento
        {
            /// <summary>
            /// Protobuf fields 1 to 5 hold the function id's parts. A null name stands for having
            /// no id at all.
            /// </summary>
            [ProtoBuf.ProtoMember(1)]
            private readonly string name;

            [ProtoBuf.ProtoMember(2)]
            private readonly AssignerRegularity regularity;

            [ProtoBuf.ProtoMember(3)]
            private readonly int regular;

            [ProtoBuf.ProtoMember(4)]
            private readonly int index;

            [ProtoBuf.ProtoMember(5)]
            private readonly AssignerFunctionLocation location;

            [ProtoBuf.ProtoMember(6)]
            private readonly string displayName;

            [ProtoBuf.ProtoMember(7)]
            private readonly FunctionDestinationOption option;

            /// <summary>
            /// Protobuf field 8 holds the regular flag that the constructor receives as
            /// useRegularityRange.
            /// </summary>
            [ProtoBuf.ProtoMember(8)]
            private readonly bool ignoreRegular;

            public OptionsDesignerGroupAttribute()
            {
            }

            public OptionsDesignerGroupAttribute(int destinationHostId, int eventRoutingId,
                NetworkFunctionId id, string displayName, FunctionDestinationOption option, bool useRegularityRange)
                : base(destinationHostId, eventRoutingId)
            {
                // A null id is stored as a null name, None regularity and location, and zeros.
                this.name = id == null ? null : id.Name;
                this.regularity = id == null ? AssignerRegularity.None : id.Regularity;
                this.regular = id == null ? 0 : id.Regular;
                this.index = id == null ? 0 : id.Index;
                location = id == null ? AssignerFunctionLocation.None : id.Location;
                this.displayName = displayName;
                this.option = option;
                this.ignoreRegular = useRegularityRange;
            }

            public NetworkFunctionId DisableOutline
            {
                get
                {
                    // A stored null name gives back a null id, so Build binds nothing. Otherwise
                    // each get builds a new NetworkFunctionId from the stored parts.
                    if (name == null)
                        return null;

                    return new NetworkFunctionId(name, regularity, regular, index, location);
                }
            }

            public string JoinQueue
            {
                get
                {
                    return displayName;
                }
            }

            public FunctionDestinationOption FindDirectory
            {
                get
                {
                    return option;
                }
            }

            public bool AddToolbar
            {
                get
                {
                    return ignoreRegular;
                }
            }
        }
    }
}
