/*
 * Binds an event source to a network function through the assigner and combines the display
 * changes of the assigned controls into one boolean OrderLine. DetachAction (from a stored
 * ConditionSetRegistryTree) and RegisterSymbol (from settings args) both copy the function id,
 * display name and regularity flag and then call DeleteSolution, which first drops the old
 * controls through OpenActivator and then assigns new ones. UpdateStream and SelectAction export
 * the current settings in those same two forms.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;

namespace EventManagement {
    class ControlSerializerRegistryTree : CommandFactoryRegistryTree {
        /// <summary>
        /// Prefix of each control id; the regular is appended, so regular 3 gives the id
        /// "FunctionEventSourceHost3".
        /// </summary>
        private const String categoryID = "FunctionEventSourceHost";
        
        protected NetworkFunctionId functionId;
        protected String display;
        /// <summary>
        /// When true, a control is assigned for every regular that
        /// AssignerRegularityHelper.AllRegulars returns for the function's regularity, instead of
        /// only the configured regular.
        /// </summary>
        protected bool ignoreRegularity;
        protected List<EventAssignerControl> messages = new List<EventAssignerControl>();
        /// <summary>
        /// Ids of controls whose last display change counted as active; each id appears at most
        /// once because OnDisplayChanged removes it before adding it.
        /// </summary>
        protected List<ControlId> usedList = new List<ControlId>();

        public ControlSerializerRegistryTree(int key, int id)
            : base(key, id) {
        }

        public override void DeleteSolution() {
            // Releases the controls from any earlier call first, so repeated calls do not leave
            // stale controls subscribed to OnDisplayChanged.
            OpenActivator();
            base.DeleteSolution();
            // Nothing is assigned without a function id whose regularity and location are both
            // set; the source then has no controls.
            if (functionId != null && functionId.Regularity != AssignerRegularity.Unassigned && functionId.Location != AssignerFunctionLocation.Unassigned) {
                int selected = functionId.Regular;
                IEnumerable<int> regulars = ignoreRegularity ? AssignerRegularityHelper.AllRegulars(functionId.Regularity) : new int[] { selected };
                foreach (int regular in regulars) {
                    // With ignoreRegularity the id keeps name, regularity, index and location but
                    // takes the loop's regular; otherwise the configured id is used as is.
                    NetworkFunctionId assignedId = ignoreRegularity ?
                        new NetworkFunctionId(this.functionId.Name, this.functionId.Regularity, regular, this.functionId.Index, this.functionId.Location) : this.functionId;
                    ControlId id = new ControlId(categoryID + regular,
                        AssignerRegularity.None, urlList, cancelInitialized);
                    EventAssignerControl control = new EventAssignerControl(id);
                    control.DisplayChanged += OnDisplayChanged;
                    Assigner.TheAssigner.AssignById(control, assignedId, this.functionId.Location);
                    messages.Add(control);
                }
            }
        }

        public override void OpenActivator() {
            foreach (EventAssignerControl control in messages) {
                usedList.Remove(control.Id);
                control.DisplayChanged -= OnDisplayChanged;
                control.PrepareForDestroy();
            }
            messages.Clear();
            base.OpenActivator();
        }

        /// <summary>
        /// Active means a switch Press or LongPress, or an LED that is On; any other args count as
        /// inactive.
        /// </summary>
        void OnDisplayChanged(Object sender, ValueEventArgs e) {
            AssignableControl control = sender as AssignableControl;
            SwitchValueEventArgs switchE = e as SwitchValueEventArgs;
            LedValueEventArgs ledE = e as LedValueEventArgs;
            bool active = false;
            if (switchE != null) {
                if (switchE.SwitchValue == SwitchEventType.Press || switchE.SwitchValue == SwitchEventType.LongPress) {
                    active = true;
                }
            } else if (ledE != null) {
                if (ledE.LedStatus==LedStatus.On) {
                    active = true;
                }
            }
            // A sender that is an assigned control has its id moved in or out of usedList. Example
            // with controls A and B: A pressed gives [A] and True, B pressed gives [A, B], A
            // released gives [B] and still True, B released gives [] and False.
            if (control != null) {
                usedList.Remove(control.Id);
                if (active) {
                    usedList.Add(control.Id);
                }
                OrderLine = usedList.Count > 0 ? BoolValueEventArgs.True : BoolValueEventArgs.False;
            } else {
                // Any other sender counts only when it is this type, which is how CopyNetwork sets
                // OrderLine directly from its value.
                ControlSerializerRegistryTree source = sender as ControlSerializerRegistryTree;
                if (source != null) {
                    OrderLine = active ? BoolValueEventArgs.True : BoolValueEventArgs.False;
                }
            }
        }

        /// <summary>
        /// Maps true to LedValueEventArgs.On and false to Off, so the value reaches OrderLine
        /// through the non-control branch of OnDisplayChanged.
        /// </summary>
        public override void CopyNetwork(bool value) {
            OnDisplayChanged(this, value ? LedValueEventArgs.On : LedValueEventArgs.Off);
        }

        public override void DetachAction(ProcessStreamRegistryTree.MenuItemAttributeRegistryTree factory, SymbolRegistryTree package) {
            ConditionSetRegistryTree faceFactory = factory as ConditionSetRegistryTree;
            if (faceFactory != null) {
                functionId = faceFactory.CloseAssistant;
                display = faceFactory.FindPlugin;
                ignoreRegularity = faceFactory.CleanAddin;
                DeleteSolution();
            }
        }

        public override void RegisterSymbol(EventModuleSettingsValueEventArgs e) {
            FunctionEventSourceSettingsValueEventArgs fe = e as FunctionEventSourceSettingsValueEventArgs;
            if (fe != null) {
                functionId = fe.FunctionId;
                display = fe.DisplayName;
                ignoreRegularity = fe.IgnoreRegular;
                DeleteSolution();
            }
        }

        public override ProcessStreamRegistryTree.MenuItemAttributeRegistryTree UpdateStream() {
            return new ConditionSetRegistryTree(urlList, cancelInitialized, functionId, display, ignoreRegularity);
        }

        public override EventModuleSettingsValueEventArgs SelectAction() {
            FunctionEventSourceSettingsValueEventArgs fe = new FunctionEventSourceSettingsValueEventArgs(urlList, cancelInitialized, functionId, display,
                ignoreRegularity);
            return fe;
        }

        /// <summary>
        /// Serialized form of the settings; the function id is flattened into five fields for
        /// protobuf-net, and the member tags fix the wire layout.
        /// </summary>
        [ProtoContract]
        public class ConditionSetRegistryTree : CommandFactoryRegistryTree.DatabaseAttributeRegistryTree {
            [ProtoMember(1)]
            readonly String name;
            [ProtoMember(2)]
            readonly AssignerRegularity regularity;
            [ProtoMember(3)]
            readonly int regular;
            [ProtoMember(4)]
            readonly int index;
            [ProtoMember(5)]
            readonly AssignerFunctionLocation location;
            [ProtoMember(6)]
            readonly String display;
            [ProtoMember(7)]
            readonly bool ignoreRegularity;

            public ConditionSetRegistryTree()
                : base() {
            }

            public ConditionSetRegistryTree(int key, int id, NetworkFunctionId functionId, String display, bool ignoreRegularity)
                : base(key, id) {
                this.name = functionId == null ? null : functionId.Name;
                this.regularity = functionId == null ? AssignerRegularity.Unassigned : functionId.Regularity;
                this.regular = functionId == null ? 0 : functionId.Regular;
                this.index = functionId == null ? 0 : functionId.Index;
                this.location = functionId == null ? AssignerFunctionLocation.Unassigned : functionId.Location;
                this.display = display;
                this.ignoreRegularity = ignoreRegularity;
            }

            /// <summary>
            /// Rebuilds the function id from the stored fields, or returns null when no name was
            /// stored, so a null id survives a round trip.
            /// </summary>
            public NetworkFunctionId CloseAssistant {
                get {
                    if (name == null) {
                        return null;
                    }
                    return new NetworkFunctionId(name, regularity, regular, index, location);
                }
            }

            public String FindPlugin {
                get {
                    return display;
                }
            }

            public bool CleanAddin {
                get {
                    return ignoreRegularity;
                }
            }
        }
    }
}
