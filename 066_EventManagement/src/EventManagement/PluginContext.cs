/*
 * Acts as an event destination that drives an assigner function by sending switch values through
 * assigner controls the event owns. Build turns the configured target function into one control
 * per regular and assigns each through the global assigner, keyed by function id. With
 * ignoreRegular set it uses every regular of the target's regularity, otherwise only the target's
 * own. Fire turns a boolean status into on/off switching or toggling according to the configured
 * option. Both configure paths store four settings and rebuild at once, CreateMemento and
 * CollateEventArgs export the same values, and UpdateData remaps an option found in older saves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.EventManagement;
using PRIRORA.AssignerLib;
using PRIRORA.ConsoleIO;
using System.Timers;

namespace EventManagement
{
    class PluginContext : EventDestinationHost
    {
        /// <summary>
        /// Combined with the regular number to name each control; for example, regular 2 gives
        /// FunctionEventDestinationHost2.
        /// </summary>
        private const string ControlNamePrefix = "FunctionEventDestinationHost";
        private bool isOn;
        /// <summary>
        /// Keyed by the function id each control is assigned to. Build fills it and Destroy empties
        /// it.
        /// </summary>
        protected Dictionary<NetworkFunctionId, EventAssignerControl> assignerControls = new Dictionary<NetworkFunctionId, EventAssignerControl>();
        protected NetworkFunctionId targetFunctionId;
        protected string displayName;
        protected FunctionDestinationOption option;
        protected bool ignoreRegular;

        public PluginContext(int eventRoutingId, int parentRoutingId)
            : base(eventRoutingId, parentRoutingId)
        {
            // Default option until configuration arrives; it makes the destination follow the
            // status directly.
            option = FunctionDestinationOption.ConnectPassword;
        }

        public override void Build()
        {
            // Destroy releases and clears the previous controls first, which also keeps
            // Dictionary.Add below from meeting a key left by an earlier build.
            Destroy();          // clean up anything that might have been previously formed.
            base.Build();

            // Nothing is assigned when there is no target, the target has no regularity or its
            // location is unassigned. The destination then has no controls, and Fire sends
            // nothing.
            if ((targetFunctionId != null) && (targetFunctionId.Regularity != AssignerRegularity.None) &&
                (targetFunctionId.Location != AssignerFunctionLocation.Unassigned))
            {
                int regular = targetFunctionId.Regular;
                IEnumerable<int> regulars = ignoreRegular ? AssignerRegularityHelper.AllRegulars(targetFunctionId.Regularity) : new[] { regular };
                foreach (int regularity in regulars)
                {
                    // With ignoreRegular, each regular gets a copy of the target that differs only
                    // in the regular; otherwise the target itself is used once.
                    NetworkFunctionId functionId = ignoreRegular ? new NetworkFunctionId(targetFunctionId.Name, targetFunctionId.Regularity, regularity, targetFunctionId.Index, targetFunctionId.Location) : targetFunctionId;
                    ControlId toolId = new ControlId(ControlNamePrefix + regularity, AssignerRegularity.InsertColumnRight, m_eventRoutingId, m_parentRoutingId);
                    EventAssignerControl assignerControl = new EventAssignerControl(toolId);
                    Assigner.TheAssigner.AssignById(assignerControl, functionId, targetFunctionId.Location);
                    // Dictionary.Add throws ArgumentException if the same function id is produced
                    // twice, so each id in the loop must be distinct.
                    assignerControls.Add(functionId, assignerControl);
                }
            }
        }
        
        public override void Destroy()
        {
            foreach (EventAssignerControl assignerControl in assignerControls.Values)
            {
                // Each control is prepared for destruction before Clear drops the references.
                assignerControl.PrepareForDestroy();
            }
            assignerControls.Clear();

            base.Destroy();
        }

        protected override void Fire()
        {
            if (CurrentStatus is BoolValueEventArgs)                // make sure its a Bool as we should be driven by a Control Value Update
            {
                bool status = (CurrentStatus as BoolValueEventArgs).BoolValue;
                // With ConnectPassword, a true status switches on and a false one switches off;
                // CleanChat does the reverse. DisplayInsert toggles, CancelTab switches on and
                // DisplayContext switches off, each acting only on true, so a press-release pair
                // gives one action.
                switch (option)
                {
                    case FunctionDestinationOption.ConnectPassword:
                        SetState(status);
                        break;
                    case FunctionDestinationOption.CleanChat:
                        SetState(!status);
                        break;
                    case FunctionDestinationOption.DisplayInsert:
                        if (status) ToggleControls();
                        break;
                    case FunctionDestinationOption.CancelTab:
                        if (status) SwitchOn();
                        break;
                    case FunctionDestinationOption.DisplayContext:
                        if (status) SwitchOff();
                        break;
                }
            }
        }

        public override void ConfigureFromMemento(EventModuleHost.EventModuleHostMemento memento, Event owner)
        {
            ActionTable remoteDestinationMemento = memento as ActionTable;
            if (remoteDestinationMemento != null)
            {
                targetFunctionId = remoteDestinationMemento.FunctionId;
                displayName = remoteDestinationMemento.DisplayName;
                option = remoteDestinationMemento.Option;
                ignoreRegular = remoteDestinationMemento.IgnoreRegular;
                // Rebuilding here makes the new target take effect at once, replacing the controls
                // assigned for the old one.
                Build();
            }
        }

        public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args)
        {
            FunctionEventDestinationSettingsValueEventArgs remoteDestinationArgs = args as FunctionEventDestinationSettingsValueEventArgs;
            if (remoteDestinationArgs != null)
            {
                targetFunctionId = remoteDestinationArgs.FunctionId;
                displayName = remoteDestinationArgs.DisplayName;
                option = remoteDestinationArgs.Option;
                ignoreRegular = remoteDestinationArgs.IgnoreRegular;
                Build();
            }
        }

        public override EventModuleHost.EventModuleHostMemento CreateMemento()
        {
            return new ActionTable(m_eventRoutingId, m_parentRoutingId, targetFunctionId, displayName, option, ignoreRegular);
        }
        public override EventModuleSettingsValueEventArgs CollateEventArgs()
        {
            FunctionEventDestinationSettingsValueEventArgs newArgs = new FunctionEventDestinationSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, targetFunctionId, displayName, option, ignoreRegular);
            return newArgs;
        }
        /// <summary>
        /// Each control gets a press followed by a release, a momentary action, and the local on
        /// flag flips.
        /// </summary>
        private void ToggleControls()
        {
            foreach (KeyValuePair<NetworkFunctionId, EventAssignerControl> pair in assignerControls)
            {
                pair.Value.Send(SwitchValueEventArgs.Press);
                pair.Value.Send(SwitchValueEventArgs.Release);
            }
            isOn = !isOn;
        }

        private void SwitchOn()
        {
            foreach (KeyValuePair<NetworkFunctionId, EventAssignerControl> pair in assignerControls)
            {
                pair.Value.Send(SwitchValueEventArgs.On);
                pair.Value.Send(SwitchValueEventArgs.Release);
            }
            isOn = true;
        }

        private void SwitchOff()
        {
            foreach (KeyValuePair<NetworkFunctionId, EventAssignerControl> pair in assignerControls)
            {
                pair.Value.Send(SwitchValueEventArgs.Off);
                pair.Value.Send(SwitchValueEventArgs.Release);
            }
            isOn = false;
        }
        private void SetState(bool on)
        {
            if (on)
                SwitchOn();
            else
                SwitchOff();
        }
        /// <summary>
        /// Only saves of version 1.1 or earlier are remapped; a save marked 2.0 or 1.2 is not.
        /// </summary>
        public override void UpdateData(int oldMajorVersion, int oldMinorVersion)
        {
            // Any major version below 1 counts as older whatever the minor, for example 0.7.
            if ((oldMajorVersion < 1) || ((oldMajorVersion == 1) && (oldMinorVersion <= 1)))     // settings saved by V1.1 or earlier
            {
                // Toggle from older saves becomes DisplayInsert, whose Fire handling toggles the
                // controls on each true status.
                if (option == FunctionDestinationOption.Toggle)
                {
                    option = FunctionDestinationOption.DisplayInsert;
                }
            }
        }

        /// <summary>
        /// Flattens the function id into separate protobuf fields so it can be stored. The
        /// parameterless constructor serves deserialization, and numbers 1 to 8 identify the fields
        /// in saved data.
        /// </summary>
        [ProtoBuf.ProtoContract]
        public class ActionTable : EventDestinationHostMemento
        {
            public ActionTable() { }
            public ActionTable(int eventRoutingId, int parentRoutingId, NetworkFunctionId functionId, string displayName, FunctionDestinationOption option, bool ignoreRegular)
                : base(eventRoutingId, parentRoutingId)
            {
                // A null function id is stored as a null name with default regularity, regular,
                // index and location.
                functionName = functionId == null ? null : functionId.Name;
                regularity = functionId == null ? AssignerRegularity.None : functionId.Regularity;
                regular = functionId == null ? 0 : functionId.Regular;
                index = functionId == null ? 0 : functionId.Index;
                location = functionId == null ? AssignerFunctionLocation.Unassigned : functionId.Location;
                this.displayName = displayName;
                this.option = option;
                this.ignoreRegular = ignoreRegular;
            }
            public NetworkFunctionId FunctionId
            {
                // A new id is built on every read. A null name reads back as no target, whether it
                // came from a null id or from an id whose name was null.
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

            [ProtoBuf.ProtoMember(1)]
            private readonly string functionName;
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
            [ProtoBuf.ProtoMember(8)]
            private readonly bool ignoreRegular;
        }
    }
}
