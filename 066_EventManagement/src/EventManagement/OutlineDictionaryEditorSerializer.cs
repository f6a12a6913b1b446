/*
 * Turns a configured network function into an event source: Build asks the shared Assigner to
 * assign one EventAssignerControl per selected regular value, and every control's DisplayChanged
 * feeds back into this host's status. The status is true while at least one control reports an LED
 * that is not off, tracked as the set of control ids in messageList. Configuration arrives from
 * either a memento or settings event args; both copy the function id, display name and
 * ignore-regular flag and then rebuild, and CreateMemento and CollateEventArgs export the same
 * three values. Build, Destroy and the display handler share both lists under one lock.
 */
using System;
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.EventManagement;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using ProtoBuf;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace EventManagement
{
    internal class OutlineDictionaryEditorSerializer : EventSourceHost
    {
        /// <summary>
        /// Prefix of each assigner control id, with the regular value appended, so regular 3 gives
        /// the id name "FunctionEventSourceHost3".
        /// </summary>
        private const string TypeName = "FunctionEventSourceHost";

        /// <summary>
        /// When null, or when its regularity or location is Invalid, Build creates no controls.
        /// </summary>
        protected NetworkFunctionId childOutput;
        protected string syncObjectMap;
        /// <summary>
        /// When true, Build assigns a control for every regular of the function's regularity
        /// instead of only the function's own regular.
        /// </summary>
        protected bool userDataSet;

        /// <summary>
        /// Controls created by Build; Destroy unhooks each one and calls PrepareForDestroy before
        /// clearing the list.
        /// </summary>
        protected List<EventAssignerControl> colorCollection = new List<EventAssignerControl>();
        /// <summary>
        /// Ids of controls currently lit; the status is true exactly while this list is non-empty.
        /// </summary>
        protected List<ControlId> messageList = new List<ControlId>();
        /// <summary>
        /// Guards both lists so the display handler never reads or changes them while Build fills
        /// them or Destroy clears them.
        /// </summary>
        private object _syncRoot = new object();

        /// <summary>
        /// EventSourceHost constructor.
        /// </summary>
        /// <param name="parentId"></param>
        /// <param name="eventId">The Id of the Event's to which this module belongs</param>
        /// <param name="debugSource"/>
        public OutlineDictionaryEditorSerializer(int parentId, int eventId, SeverityTraceSource debugSource)
            : base(parentId, eventId, debugSource)
        {
        }

        #region Debug Tracing
        protected override string DebugTracableTypeName
        {
            get
            {
                return "FunctionEventSourceHost";
            }
        }
        #endregion

        /// <summary>
        /// Initalizes the local resources needed by an EventSource
        /// </summary>
        public override void Build()
        {
            // Destroy runs first so a rebuild unhooks the previous controls; without it the old
            // controls would keep raising DisplayChanged and stay in colorCollection.
            Destroy();

            base.Build();
            
            lock (_syncRoot)
            {
                // Both regularity and location must be valid before anything is assigned.
                if (childOutput != null && childOutput.Regularity != AssignerRegularity.Invalid
                        && childOutput.Location != AssignerFunctionLocation.Invalid)
                {
                    int functionRegular = childOutput.Regular;

                    IEnumerable<int> regulars;

                    if (userDataSet)
                    {
                        regulars = AssignerRegularityHelper.AllRegulars(childOutput.Regularity);
                    }
                    else
                    {
                        // Without the flag only the configured regular is used, giving exactly one
                        // control.
                        regulars = new [] { functionRegular };
                    }

                    foreach (var regular in regulars)
                    {
                        // With the flag, a copy of the function id carries each regular in turn;
                        // otherwise the configured id is passed unchanged.
                        var newFunctionId = userDataSet 
                                                ? new NetworkFunctionId(childOutput.Name, childOutput.Regularity, regular, childOutput.Index, childOutput.Location) 
                                                : childOutput;

                        var newAssigner = new EventAssignerControl(new ControlId(TypeName + regular, AssignerRegularity.Event, m_eventRoutingId, m_parentRoutingId));

                        // The handler is attached before AssignById, so any display change raised
                        // from that call already reaches it.
                        newAssigner.DisplayChanged += OnDisplayChanged;
                        Assigner.TheAssigner.AssignById(newAssigner, newFunctionId, childOutput.Location);
                        
                        colorCollection.Add(newAssigner);
                    }
                }
            }
        }

        /// <summary>
        /// Destroys the local resources used by <see cref="Build"/>
        /// </summary>
        public override void Destroy()
        {
            lock (_syncRoot)
            {
                foreach (var assigner in colorCollection)
                {
                    assigner.DisplayChanged -= OnDisplayChanged;
                    assigner.PrepareForDestroy();
                }

                // Lit ids are dropped with their controls so a rebuild starts counting from zero;
                // the current status itself is not reset here.
                messageList.Clear();

                colorCollection.Clear();
            }

            base.Destroy();
        }

        /// <summary>
        /// Args that are not LedValueEventArgs count as off, so isOn is then false.
        /// </summary>
        private void OnDisplayChanged(object sender, ValueEventArgs args)
        {
            var messageStatusEventArgs = args as LedValueEventArgs;
            AssignableControl currentControl = sender as AssignableControl;

            bool isOn = (messageStatusEventArgs != null && messageStatusEventArgs.LedStatus != LedStatus.Off);

            if (currentControl != null)
            {
                lock (_syncRoot)
                {
                    // Removing before adding keeps each id at most once. Example: A on and B on
                    // give a count of 2 and true; A off leaves 1, still true; B off leaves 0,
                    // false.
                    messageList.Remove(currentControl.Id);

                    if (isOn)
                    {
                        messageList.Add(currentControl.Id);
                    }
                    
                    SetCurrentStatus(messageList.Count > 0 ? BoolValueEventArgs.True : BoolValueEventArgs.False);
                }
            }
            else if (sender is OutlineDictionaryEditorSerializer)
            {
                SetCurrentStatus(isOn ? BoolValueEventArgs.True : BoolValueEventArgs.False);
            }
        }

        /// <summary>
        /// Immediately invokes a status signal which is true if <paramref name="on"/> is true and false otherwise.
        /// </summary>
        /// <param name="on"></param>
        public override void InvokeTest(bool on)
        {
            // Passing this host as sender routes the call to the direct branch rather than the
            // control branch.
            OnDisplayChanged(this, on ? LedValueEventArgs.On : LedValueEventArgs.Off);
        }

        /// <summary>
        /// Build the module according to a serialized set of data.
        /// </summary>
        /// <param name="memento"></param>
        /// <param name="owner"></param>
        public override void ConfigureFromMemento(EventModuleHostMemento memento, Event owner)
        {
            base.ConfigureFromMemento(memento, owner);

            DeviceStackEditorSerializer source;

            // Any other memento type is ignored after the base handling, leaving the fields and
            // controls as they were.
            if ((source = memento as DeviceStackEditorSerializer) != null)
            {
                childOutput = source.DisableDialog;
                syncObjectMap = source.UncheckBuilder;
                userDataSet = source.GenerateActivity;

                // Rebuilds at once so the new function id and flag take effect.
                Build();
            }
        }

        /// <summary>
        /// Build the module according to <see cref="EventModuleSettingsValueEventArgs"/>.
        /// </summary>
        /// <param name="args"></param>
        /// <param name="owner"></param>
        public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, Event owner)
        {
            base.ConfigureFromEventArgs(args, owner);

            FunctionEventSourceSettingsValueEventArgs source;

            if ((source = args as FunctionEventSourceSettingsValueEventArgs) != null)
            {
                childOutput = source.FunctionId;
                syncObjectMap = source.DisplayName;
                userDataSet = source.IgnoreRegular;

                Build();
            }
        }

        /// <summary>
        /// Creates a serializable memento of the EventSourceType
        /// </summary>
        /// <returns></returns>
        public override EventModuleHostMemento CreateMemento()
        {
            // The memento flattens the function id into separate fields; see the memento
            // constructor.
            return new DeviceStackEditorSerializer(m_eventRoutingId, m_parentRoutingId, childOutput, syncObjectMap, userDataSet, SourceStatusIsIgnored, SourceIsEventTally);
        }

        /// <summary>
        /// Collate the settings from the EventModuleHost into an EventModuleSettingsValueEventArgs
        /// </summary>
        /// <returns></returns>
        public override EventModuleSettingsValueEventArgs CollateEventArgs()
        {
            return new FunctionEventSourceSettingsValueEventArgs(m_eventRoutingId,
                                                                m_parentRoutingId,
                                                                IsEnabled,
                                                                CurrentStatusBool, childOutput, syncObjectMap, userDataSet, SourceStatusIsIgnored, SourceIsEventTally);
        }
        
        /// <summary>
        /// Serializable memento containing all fields which need to be stored / transferred
        /// for a FunctionEventSourceHost
        /// </summary>
        [ProtoContract]
        public class DeviceStackEditorSerializer : EventSourceHostMemento
        {
            [ProtoMember(1)]
            private readonly string _name;

            [ProtoMember(2)]
            private readonly AssignerRegularity _regularity;

            [ProtoMember(3)]
            private readonly int _regular;

            [ProtoMember(4)]
            private readonly int _index;

            [ProtoMember(5)]
            private readonly AssignerFunctionLocation _location;

            [ProtoMember(6)]
            private readonly string _displayName;

            [ProtoMember(7)]
            private readonly bool _ignoreRegular;

            public DeviceStackEditorSerializer()
            {
            }

            /// <summary>
            /// DeviceStackEditorSerializer constructor.
            /// </summary>
            /// <param name="eventRoutingId"></param>
            /// <param name="parentRoutingId"></param>
            /// <param name="functionId"></param>
            /// <param name="displayName"></param>
            /// <param name="ignoreRegular"></param>
            /// <param name="sourceStatusIsIgnored"></param>
            /// <param name="sourceIsEventTally"></param>
            public DeviceStackEditorSerializer(int eventRoutingId, int parentRoutingId, NetworkFunctionId functionId, string displayName, bool ignoreRegular, bool sourceStatusIsIgnored, bool sourceIsEventTally)
                : base(eventRoutingId, parentRoutingId, sourceStatusIsIgnored, sourceIsEventTally, false)
            {
                // A null function id is stored as a null name with Invalid regularity and location
                // and zero numbers, which DisableDialog later reads back as null.
                _name = functionId?.Name;
                _regularity = functionId?.Regularity ?? AssignerRegularity.Invalid;
                _regular = functionId?.Regular ?? 0;
                _index = functionId?.Index ?? 0;
                _location = functionId?.Location ?? AssignerFunctionLocation.Invalid;
                _displayName = displayName;
                _ignoreRegular = ignoreRegular;
            }

            public NetworkFunctionId DisableDialog
            {
                get
                {
                    // A null name means no function id was saved, so a function id whose own name
                    // was null also comes back as null.
                    if (_name == null)
                    {
                        return null;
                    }
                    else
                    {
                        return new NetworkFunctionId(_name, _regularity, _regular, _index, _location);
                    }
                }
            }

            public string UncheckBuilder
            {
                get
                {
                    return _displayName;
                }
            }

            public bool GenerateActivity
            {
                get
                {
                    return _ignoreRegular;
                }
            }
        }
    }
}
