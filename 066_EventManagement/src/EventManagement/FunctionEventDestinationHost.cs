/*
 * Drives a switch-style network function from a boolean event, turning the event's status into On,
 * Off or a press-release sequence according to the configured option. Update assigns one
 * EventAssignerControl per target function id and records each one in controls. The target is
 * either the configured id alone or, with ignoreRegular, a copy of it for every regular of its
 * regularity. Fire reads the status, and the private Send helpers push SwitchValueEventArgs to
 * every stored control; Destroy releases them. Settings come from a memento or settings args, are
 * written back by CreateMemento and CollateEventArgs, and UpdateData migrates options saved by old
 * versions.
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
    /// <summary>
    /// Event destination exemplar for a Function.
    /// </summary>
    internal class FunctionEventDestinationHost : EventDestinationHost
    {
        #region Members
        private const string TypeName = "FunctionEventDestinationHost";

        /// <summary>
        /// Null until configured; Update creates no controls while it is null or while its
        /// regularity or location is Nothing.
        /// </summary>
        protected NetworkFunctionId functionId;
        /// <summary>
        /// Only stored, saved and reported; it plays no part in building ids or in what is sent.
        /// </summary>
        protected string displayName;
        protected FunctionDestinationOption option;

        /// <summary>
        /// When set, the regular inside functionId is replaced in turn by each regular of its
        /// regularity.
        /// </summary>
        protected bool ignoreRegular;

        protected Dictionary<NetworkFunctionId, EventAssignerControl> controls = new Dictionary<NetworkFunctionId, EventAssignerControl>();
        #endregion
        #region Ctors

        public FunctionEventDestinationHost(int eventRoutingId, int parentRoutingId, SeverityTraceSource traceSource) : base(eventRoutingId, parentRoutingId, traceSource)
        {
            // Press applies until settings replace it.
            option = FunctionDestinationOption.Press;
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
            // Releases the controls of the previous Update and empties the dictionary, so each
            // rebuild starts from no assignments.
            Destroy();

            base.Update();

            // All three checks must pass; otherwise controls stays empty and Fire sends nothing.
            if (functionId != null && functionId.Regularity != AssignerRegularity.Nothing && functionId.Location != AssignerFunctionLocation.Nothing)
            {
                int regular = functionId.Regular;
                // Without ignoreRegular only functionId.Regular is used; with it, one id is made
                // for each value from AllRegulars.
                IEnumerable<int> regularIds = ignoreRegular ? functionId.Regularity.AllRegulars() : (IEnumerable<int>)new[] { regular };
                foreach (int regularId in regularIds)
                {
                    // The copy keeps the name, index and location and swaps in regularId; without
                    // ignoreRegular, the configured instance itself becomes the key.
                    NetworkFunctionId assignedId = ignoreRegular ? new NetworkFunctionId(functionId.Name, functionId.Regularity, regularId, functionId.Index,
                        functionId.Location) : functionId;
                    // The control id joins TypeName and the regular, for example
                    // "FunctionEventDestinationHost2" for regular 2, and it carries this host's
                    // routing ids.
                    EventAssignerControl control = new EventAssignerControl(new ControlId(TypeName + regularId.ToString(), AssignerRegularity.AssignToEngine, m_eventRoutingId, m_parentRoutingId));
                    Assigner.TheAssigner.AssignById(control, assignedId);
                    // Keyed by the assigned id, so Fire and the Send helpers reach every
                    // assignment made here.
                    controls.Add(assignedId, control);
                }
            }
        }

        public override void Destroy()
        {
            foreach (EventAssignerControl control in controls.Values)
            {
                control.PrepareForDestroy();
            }

            controls.Clear();

            base.Destroy();
        }

        protected override void Fire(EventArgs forceStatusArgs = null)
        {
            // A forced status takes precedence over CurrentStatus; anything other than
            // BoolValueEventArgs sends nothing.
            if ((forceStatusArgs ?? CurrentStatus) is BoolValueEventArgs bv)
            {
                bool newState = bv.BoolValue;

                // Press mirrors the status (true sends On, false sends Off), and Release sends the
                // opposite. PressRelease, On and Off react only to a true status and send nothing
                // on false. An option with no case here, such as Unknown, produces no output.
                switch (option)
                {
                    case FunctionDestinationOption.Press:
                        SendState(newState);
                        break;
                    case FunctionDestinationOption.Release:
                        SendState(!newState);
                        break;
                    case FunctionDestinationOption.PressRelease:
                        // A true status sends the full PrePress, Press, Release sequence, so one
                        // trigger acts as a complete button push.
                        if (newState) SendPressRelease();
                        break;
                    case FunctionDestinationOption.On:
                        if (newState) SendOn();
                        break;
                    case FunctionDestinationOption.Off:
                        if (newState) SendOff();
                        break;
                }
            }
        }

        public override void ConfigureFromMemento(EventModuleHost.EventModuleHostMemento memento, Event owner, bool isFromFileImport)
        {
            // A memento of any other type is ignored and leaves settings and controls unchanged.
            if (memento is FunctionEventDestinationHostMemento settings)
            {
                this.functionId = settings.FunctionId;
                this.displayName = settings.DisplayName;
                this.option = settings.Option;
                this.ignoreRegular = settings.IgnoreRegular;
                // Called only after all four fields are set, so any rebuild sees the complete new
                // configuration.
                UpdateIfAllowed();
            }
        }

        public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, Event owner)
        {
            // Base settings are applied first; the function fields follow only for function
            // settings args.
            base.ConfigureFromEventArgs(args, owner);

            if (args is FunctionEventDestinationSettingsValueEventArgs eventSettings)
            {
                this.functionId = eventSettings.FunctionId;
                this.displayName = eventSettings.DisplayName;
                this.option = eventSettings.Option;
                this.ignoreRegular = eventSettings.IgnoreRegular;
                UpdateIfAllowed();
            }
        }

        public override EventModuleHost.EventModuleHostMemento CreateMemento()
        {
            // functionId may be null here; the memento constructor stores that as a null name.
            return new FunctionEventDestinationHostMemento(m_eventRoutingId, m_parentRoutingId, functionId, displayName, option, ignoreRegular);
        }

        public override EventModuleSettingsValueEventArgs CollateEventArgs()
        {
            return new FunctionEventDestinationSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, IsEnabled, CurrentStatusBool, this.functionId, this.displayName,
                this.option, this.ignoreRegular);
        }

        private void SendPressRelease()
        {
            // Each control receives the three values in this order before the next control gets
            // any.
            foreach (KeyValuePair<NetworkFunctionId, EventAssignerControl> kvp in controls)
            {
                kvp.Value.Send(SwitchValueEventArgs.PrePress);
                kvp.Value.Send(SwitchValueEventArgs.Press);
                kvp.Value.Send(SwitchValueEventArgs.Release);
            }
        }

        private void SendOn()
        {
            foreach (KeyValuePair<NetworkFunctionId, EventAssignerControl> kvp in controls)
            {
                kvp.Value.Send(SwitchValueEventArgs.On);
            }
        }

        private void SendOff()
        {
            foreach (KeyValuePair<NetworkFunctionId, EventAssignerControl> kvp in controls)
            {
                kvp.Value.Send(SwitchValueEventArgs.Off);
            }
        }

        private void SendState(bool on)
        {
            // Shared by Press and Release; Release passes the negated status, so a true status
            // sends Off.
            if (on)
            {
                SendOn();
            }
            else
            {
                SendOff();
            }
        }
        /// <summary>
        /// Called when the deserialized object requires data updates to support older versions.
        /// </summary>
        public override void UpdateData(int oldMajorVersion, int oldMinorVersion)
        {
            // The version must be at most 1.1, so e.g. saved version 1.1, 0.1 or 0.2 is upgraded
            // but 1.2 is not.
            if (oldMajorVersion < 1 || (oldMajorVersion == 1 && oldMinorVersion <= 1))
            {
                // An option saved as Unknown by those versions becomes PressRelease; any other
                // saved option is kept.
                if (this.option == FunctionDestinationOption.Unknown)
                    this.option = FunctionDestinationOption.PressRelease;
            }
        }
        #endregion
        #region Types

        /// <summary>
        /// Memento for object settings.
        /// </summary>
        [ProtoContract]
        public class FunctionEventDestinationHostMemento : EventDestinationHostMemento
        {
            /// <summary>
            /// ProtoMember numbers are the protobuf wire tags; renumbering or reusing them would
            /// make saved mementos load into the wrong fields.
            /// </summary>
            [ProtoMember(1)]
            readonly string functionName;
            [ProtoMember(2)]
            readonly AssignerRegularity regularity;
            [ProtoMember(3)]
            readonly int regular;
            [ProtoMember(4)]
            readonly int index;

            [ProtoMember(5)]
            readonly AssignerFunctionLocation location;
            [ProtoMember(6)]
            readonly string displayName;

            [ProtoMember(7)]
            readonly FunctionDestinationOption option;
            [ProtoMember(8)]
            readonly bool ignoreRegular;

            // Default ctor is required by ProtoBuf.
            public FunctionEventDestinationHostMemento() : base()
            {
            }

            public FunctionEventDestinationHostMemento(int eventRoutingId, int parentRoutingId, NetworkFunctionId functionId, string displayName, FunctionDestinationOption option,
                bool ignoreRegular) : base(eventRoutingId, parentRoutingId)
            {
                // The NetworkFunctionId is stored as separate fields for serialization; a null id
                // leaves functionName null, regularity and location Nothing, and regular and index
                // 0.
                functionName = functionId?.Name;
                regularity = functionId == null ? AssignerRegularity.Nothing : functionId.Regularity;
                regular = functionId == null ? 0 : functionId.Regular;
                index = functionId == null ? 0 : functionId.Index;
                location = functionId == null ? AssignerFunctionLocation.Nothing : functionId.Location;
                this.displayName = displayName;
                this.option = option;
                this.ignoreRegular = ignoreRegular;
            }

            public NetworkFunctionId FunctionId
            {
                // A null name maps back to a null id, so a memento saved without a function
                // restores with none; otherwise each read builds a new NetworkFunctionId from the
                // five stored fields.
                get { return functionName == null ? null : new NetworkFunctionId(functionName, regularity, regular, index, location); }
            }

            public string DisplayName
            {
                get { return displayName; }
            }

            public FunctionDestinationOption Option
            {
                get { return option; }
            }

            public bool IgnoreRegular
            {
                get { return ignoreRegular; }
            }
        }
        #endregion
    }
}
