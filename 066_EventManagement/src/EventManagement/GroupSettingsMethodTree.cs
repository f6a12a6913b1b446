/*
 * Turns boolean event status into actions on a network function by building one
 * EventAssignerControl per targeted regular and sending switch values through them. The function
 * id, display name, option and ignoreRegular flag come from a BuilderConverterMethodTree memento
 * or from settings event args, and both paths rebuild the controls right away. Build always starts
 * with Destroy, which prepares every control for destruction and empties the dictionary, so it
 * holds only the current build's controls. Fire picks on, off or a press sequence from the option
 * and sends it to every control in the dictionary.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;
using PRIRORA.AssignerLib;
using PRIRORA.EventManagement;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.Severity;
namespace EventManagement
{
    class GroupSettingsMethodTree : EventDestinationHost
    {
        private const string TypeName = "FunctionEventDestinationHost";
        /// <summary>
        /// Null until configured, and Build then creates no controls.
        /// </summary>
        protected NetworkFunctionId functionId;
        protected string displayName;
        protected FunctionDestinationOption option;
        protected bool ignoreRegular;
        /// <summary>
        /// Keyed by the function id each control was assigned to; emptied by Destroy.
        /// </summary>
        protected Dictionary<NetworkFunctionId, EventAssignerControl> controls = new();
        public GroupSettingsMethodTree(int eventRoutingId, int parentRoutingId, SeverityTraceSource traceSource) : base(eventRoutingId, parentRoutingId, traceSource)
        {
            // Starting option before ConfigureFromMemento or ConfigureFromEventArgs overwrites it.
            option = FunctionDestinationOption.ActivateFunction;
        }
        protected override string DebugTracableTypeName => TypeName;
        public override void Build()
        {
            Destroy();
            base.Build();
            // Nothing is assigned unless an id is set and both its regularity and location are
            // something other than None.
            if (functionId is not null && functionId.Regularity != AssignerRegularity.None && functionId.Location != AssignerFunctionLocation.None)
            {
                int regular = functionId.Regular;
                IEnumerable<int> regulars;
                // Without ignoreRegular only the id's own regular is used; with it, every regular
                // that AssignerRegularityHelper.AllRegulars yields for the regularity gets a
                // control.
                if (!ignoreRegular)
                {
                    int[] singleRegular = new int[1];
                    singleRegular[0] = regular;
                    regulars = singleRegular;
                }
                else
                {
                    regulars = AssignerRegularityHelper.AllRegulars(functionId.Regularity);
                }
                foreach (int currentRegular in regulars)
                {
                    // With ignoreRegular each control gets a copy of the id that differs only in
                    // its regular; otherwise the configured id itself is used.
                    NetworkFunctionId networkFunctionId = ignoreRegular ? new NetworkFunctionId(functionId.Name, functionId.Regularity, currentRegular, functionId.Index, functionId.Location) : functionId;
                    // The control id text is the type name followed by the regular, e.g.
                    // FunctionEventDestinationHost3 for regular 3, with Sporadic regularity and
                    // this host's routing ids.
                    EventAssignerControl control = new EventAssignerControl(new ControlId(string.Concat(new object[]
                    {
                        TypeName,
                        currentRegular
                    }), AssignerRegularity.Sporadic, m_eventRoutingId, m_parentRoutingId));
                    Assigner.TheAssigner.AssignById(control, networkFunctionId, functionId.Location);
                    // Destroy ran at the top of Build, so Add does not meet keys left from an
                    // earlier build.
                    controls.Add(networkFunctionId, control);
                }
            }
        }
        public override void Destroy()
        {
            foreach (EventAssignerControl eventAssignerControl in controls.Values)
            {
                // Every control is prepared before the dictionary is cleared, since after Clear
                // this host no longer reaches them.
                eventAssignerControl.PrepareForDestroy();
            }
            controls.Clear();
            base.Destroy();
        }
        protected override void Fire()
        {
            // Any other status type is ignored.
            if (CurrentStatus is BoolValueEventArgs)
            {
                bool boolValue = (CurrentStatus as BoolValueEventArgs).BoolValue;
                switch (option)
                {
                    // ActivateFunction follows the value: true sends On and false sends Off; the
                    // inverse option swaps them.
                    case FunctionDestinationOption.ActivateFunction:
                        SetState(boolValue);
                        return;
                    case FunctionDestinationOption.ActivateFunctionInverse:
                        SetState(!boolValue);
                        return;
                    // Toggle, OnlyInContext and OnlyInContextInverse act only on true; a false
                    // value sends nothing.
                    case FunctionDestinationOption.ToggleFunction:
                        if (boolValue)
                        {
                            PressControls();
                            return;
                        }
                        return;
                    case FunctionDestinationOption.OnlyInContext:
                        if (boolValue)
                        {
                            SwitchOn();
                            return;
                        }
                        return;
                    case FunctionDestinationOption.OnlyInContextInverse:
                        if (boolValue)
                        {
                            SwitchOff();
                            return;
                        }
                        return;
                    default:
                        return;
                }
            }
        }
        public override void ConfigureFromMemento(PRIRORA.EventManagement.EventModuleHost.EventModuleHostMemento memento, Event owner)
        {
            // A memento of another type changes nothing and skips the rebuild.
            BuilderConverterMethodTree methodTree = memento as BuilderConverterMethodTree;
            if (methodTree is not null)
            {
                functionId = methodTree.ViewSymbol;
                displayName = methodTree.ExitResource;
                option = methodTree.NavigateStore;
                ignoreRegular = methodTree.ExitActivity;
                // Configuring rebuilds right away, so the controls match the new id and
                // ignoreRegular flag before the next Fire.
                Build();
            }
        }
        public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, Event owner)
        {
            FunctionEventDestinationSettingsValueEventArgs functionEventDestinationSettingsValueEventArgs = args as FunctionEventDestinationSettingsValueEventArgs;
            if (functionEventDestinationSettingsValueEventArgs is not null)
            {
                functionId = functionEventDestinationSettingsValueEventArgs.FunctionId;
                displayName = functionEventDestinationSettingsValueEventArgs.DisplayName;
                option = functionEventDestinationSettingsValueEventArgs.Option;
                ignoreRegular = functionEventDestinationSettingsValueEventArgs.IgnoreRegular;
                Build();
            }
        }
        public override PRIRORA.EventManagement.EventModuleHost.EventModuleHostMemento CreateMemento()
        {
            return new BuilderConverterMethodTree(m_eventRoutingId, m_parentRoutingId, functionId, displayName, option, ignoreRegular);
        }
        public override EventModuleSettingsValueEventArgs CollateEventArgs()
        {
            return new FunctionEventDestinationSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, functionId, displayName, option, ignoreRegular);
        }
        private void PressControls()
        {
            foreach (KeyValuePair<NetworkFunctionId, EventAssignerControl> keyValuePair in controls)
            {
                // Each control gets the full PrePress, Press, Release sequence before the next
                // control starts.
                keyValuePair.Value.Send(SwitchValueEventArgs.PrePress);
                keyValuePair.Value.Send(SwitchValueEventArgs.Press);
                keyValuePair.Value.Send(SwitchValueEventArgs.Release);
            }
        }
        private void SwitchOn()
        {
            foreach (KeyValuePair<NetworkFunctionId, EventAssignerControl> keyValuePair in controls)
            {
                keyValuePair.Value.Send(SwitchValueEventArgs.On);
            }
        }
        private void SwitchOff()
        {
            foreach (KeyValuePair<NetworkFunctionId, EventAssignerControl> keyValuePair in controls)
            {
                keyValuePair.Value.Send(SwitchValueEventArgs.Off);
            }
        }
        private void SetState(bool on)
        {
            if (on)
            {
                SwitchOn();
                return;
            }
            SwitchOff();
        }
        public override void UpdateData(int oldMajorVersion, int oldMinorVersion)
        {
            // For data up to version 1.1, a stored option equal to the enum default becomes
            // ToggleFunction; later data and other options are kept.
            if ((oldMajorVersion < 1 || (oldMajorVersion == 1 && oldMinorVersion <= 1)) && option == default(FunctionDestinationOption))
            {
                option = FunctionDestinationOption.ToggleFunction;
            }
        }
        /// <summary>
        /// Stores the function id flattened into members 1 to 5, with display name, option and flag
        /// as members 6 to 8.
        /// </summary>
        [ProtoContract]
        public class BuilderConverterMethodTree : EventDestinationHostMemento
        {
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
            private readonly FunctionDestinationOption option;
            [ProtoMember(8)]
            private readonly bool ignoreRegular;
            /// <summary>
            /// Parameterless constructor for protobuf-net deserialization.
            /// </summary>
            public BuilderConverterMethodTree()
            {
            }
            public BuilderConverterMethodTree(int eventRoutingId, int parentRoutingId, NetworkFunctionId functionId, string displayName, FunctionDestinationOption option, bool ignoreRegular) : base(eventRoutingId, parentRoutingId)
            {
                // A null function id is stored as a null name, None regularity and location and
                // zero regular and index, which ViewSymbol reads back as null.
                name = functionId?.Name;
                regularity = functionId?.Regularity ?? AssignerRegularity.None;
                regular = functionId?.Regular ?? 0;
                index = functionId?.Index ?? 0;
                location = functionId?.Location ?? AssignerFunctionLocation.None;
                this.displayName = displayName;
                this.option = option;
                this.ignoreRegular = ignoreRegular;
            }
            public NetworkFunctionId ViewSymbol
            {
                get
                {
                    // A null name is read as no function id, so any stored id whose name is null
                    // also comes back as null.
                    if (name is null) return null;
                    return new NetworkFunctionId(name, regularity, regular, index, location);
                }
            }
            public string ExitResource => displayName;
            public FunctionDestinationOption NavigateStore => option;
            public bool ExitActivity => ignoreRegular;
        }
    }
}
