/*
 * Drives a boolean status from the LED state of an assigner function. For this it creates helper
 * EventAssignerControls and assigns them to that function: one for the function's own regular, or
 * one for each regular of its regularity when ignoreRegular is set. Each helper's DisplayChanged
 * feeds OnHelperControlDisplayChanged. That handler keeps the ids of lit helpers and sets the
 * status true while any remain. Build tears down and recreates the helpers and Destroy detaches
 * them. Both share one lock with the handler over the helper and active lists. Configuration from
 * a memento or settings args always triggers a full Build.
 */
using EventManagement;
using System;
using System.Collections.Generic;
using ProtoBuf;
using PRIRORA.AssignerLib;
using PRIRORA.EventManagement;
using static PRIRORA.EventManagement.EventModuleHost;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace EventManagement
{
    class FunctionEventSourceHost : PRIRORA.EventManagement.EventSourceHost
    {
        /// <summary>
        /// Each helper's control id starts with this prefix followed by its regular; for example,
        /// regular 3 gives "FunctionEventSourceHost3".
        /// </summary>
        private const string kAssignerControlIdPrefix = "FunctionEventSourceHost";
        protected NetworkFunctionId functionId;
        protected string displayName;
        /// <summary>
        /// When true, helpers cover every regular of the function's regularity instead of only its
        /// own regular.
        /// </summary>
        protected bool ignoreRegular;
        protected List<EventAssignerControl> helperControls = new List<EventAssignerControl>();
        /// <summary>
        /// Ids of helpers whose LED is not off; the status is true exactly while this list is
        /// non-empty.
        /// </summary>
        protected List<ControlId> activeControls = new List<ControlId>();
        /// <summary>
        /// Guards both lists against display callbacks racing with Build or Destroy.
        /// </summary>
        private object assignerControlLockObject = new object();

        public FunctionEventSourceHost(int eventRoutingGroupId, int eventRoutingId, SeverityTraceSource nextHandler)
            : base(eventRoutingGroupId, eventRoutingId, nextHandler)
        {
        }

        public override void Build()
        {
            Destroy();
            base.Build();

            lock (assignerControlLockObject) {
                // A null function id, or one with no regularity or no location, creates no helpers
                // and leaves the status as it was.
                if (functionId != null &&
                    functionId.Regularity != AssignerRegularity.NoRegularity &&
                    functionId.Location != AssignerFunctionLocation.NoLocation) {
                    int functionRegular = functionId.Regular;

                    IEnumerable<int> regularsToCreateDestsFor;
                    if (!ignoreRegular) {
                        // A one-element sequence holding the function's own regular.
                        IEnumerable<int> items = new int[] {functionRegular};
                        regularsToCreateDestsFor = items;
                    }
                    else {
                        regularsToCreateDestsFor = AssignerRegularityHelper.AllRegulars(functionId.Regularity);
                    }

                    foreach (var regular in regularsToCreateDestsFor) {
                        // When regulars are ignored, each helper gets a copy of the function id
                        // with only the regular replaced; otherwise the configured id is used as
                        // is.
                        var regularFunctionId = ignoreRegular
                                                    ? new NetworkFunctionId(functionId.Name, functionId.Regularity, regular,
                                                                     functionId.Index, functionId.Location)
                                                    : functionId;
                        var helperControl =
                            new EventAssignerControl(new ControlId(kAssignerControlIdPrefix + regular,
                                                                   AssignerRegularity.EventModuleParam, m_eventRoutingId,
                                                                   m_parentRoutingId));
                        // Subscribing before assigning means any display change the assignment
                        // raises already reaches the handler.
                        helperControl.DisplayChanged += OnHelperControlDisplayChanged;
                        Assigner.TheAssigner.AssignById(helperControl, regularFunctionId, functionId.Location);

                        helperControls.Add(helperControl);
                    }
                }
            }
        }

        public override void Destroy()
        {
            lock (assignerControlLockObject) {
                // Unsubscribing before PrepareForDestroy keeps teardown display updates from
                // changing the status.
                foreach (EventAssignerControl assignerControl in helperControls) {
                    assignerControl.DisplayChanged -= OnHelperControlDisplayChanged;
                    assignerControl.PrepareForDestroy();
                }
                // Clears the active ids but does not reset CurrentStatus, which keeps its last
                // value until a new display change arrives.
                activeControls.Clear();
                helperControls.Clear();
            }

            base.Destroy();
        }

        /// <summary>
        /// Arguments that are not LED values count as off. For a helper sender, its id is first
        /// removed and then added back only if lit, so no id is listed twice. For example, with
        /// helpers A and B both lit the count is 2. A going off leaves 1 and the status stays true,
        /// then B going off leaves 0 and sets it false. A host sender, as from InvokeTest, sets the
        /// status directly and bypasses the list.
        /// </summary>
        private void OnHelperControlDisplayChanged(object sender, ValueEventArgs args)
        {
            var ledValue = args as LedValueEventArgs;
            var sourceControl = sender as AssignableControl;
            bool ledON = ledValue != null && ledValue.LedStatus != LedStatus.Off;
            if (sourceControl != null) {
                lock (assignerControlLockObject) {
                    activeControls.Remove(sourceControl.Id);
                    if (ledON) {
                        activeControls.Add(sourceControl.Id);
                    }
                    CurrentStatus = activeControls.Count > 0 ? BoolValueEventArgs.True : BoolValueEventArgs.False;
                }
            }
            else if (sender is FunctionEventSourceHost) {
                CurrentStatus = ledON ? BoolValueEventArgs.True : BoolValueEventArgs.False;
            }
        }

        public override void InvokeTest(bool on)
        {
            // Passing the host itself as sender takes the direct branch of the handler.
            OnHelperControlDisplayChanged(this, (on) ? LedValueEventArgs.On : LedValueEventArgs.Off);
        }

        public override void ConfigureFromMemento(EventModuleHostMemento memento, Event owner)
        {
            var moduleSourceHostMemento = memento as FunctionEvSrcHostMemento;
            if (moduleSourceHostMemento != null) {
                // Build runs even when the values are unchanged, so every helper is recreated and
                // reassigned.
                functionId = moduleSourceHostMemento.FunctionId;
                displayName = moduleSourceHostMemento.DisplayName;
                ignoreRegular = moduleSourceHostMemento.IgnoreRegular;
                Build();
            }
        }

        public override void ConfigureFromEventArgs(PRIRORA.NetworkTypes.Events.EventModuleSettingsValueEventArgs args, Event owner)
        {
            var functionSrcHostArgs = args as PRIRORA.NetworkTypes.Events.FunctionEventSourceSettingsValueEventArgs;
            if (functionSrcHostArgs != null) {
                functionId = functionSrcHostArgs.FunctionId;
                displayName = functionSrcHostArgs.DisplayName;
                ignoreRegular = functionSrcHostArgs.IgnoreRegular;
                Build();
            }
        }

        public override EventModuleHostMemento CreateMemento()
        {
            return new FunctionEvSrcHostMemento(m_eventRoutingId, m_parentRoutingId, functionId, displayName, ignoreRegular);
        }

        public override PRIRORA.NetworkTypes.Events.EventModuleSettingsValueEventArgs CollateEventArgs()
        {
            return new PRIRORA.NetworkTypes.Events.FunctionEventSourceSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, functionId, displayName, ignoreRegular);
        }

        /// <summary>
        /// ProtoBuf member numbers 1 to 7 are the stored field tags and must stay stable for
        /// existing mementos.
        /// </summary>
        [ProtoContract]
        public class FunctionEvSrcHostMemento : EventSourceHostMemento
        {
            [ProtoMember(1)]
            private readonly string functionName;
            [ProtoMember(2)]
            private readonly AssignerRegularity functionRegularity;
            [ProtoMember(3)]
            private readonly int functionRegular;
            [ProtoMember(4)]
            private readonly int functionIndex;
            [ProtoMember(5)]
            private readonly AssignerFunctionLocation functionLocation;
            [ProtoMember(6)]
            private readonly string displayName;
            [ProtoMember(7)]
            private readonly bool ignoreRegular;

            public FunctionEvSrcHostMemento()
            {
            }

            public FunctionEvSrcHostMemento(int eventRoutingGroupId, int eventRoutingId, NetworkFunctionId functionId, string displayName, bool ignoreRegular)
                : base(eventRoutingGroupId, eventRoutingId)
            {
                // The function id is flattened into separate fields; a null id is stored as a null
                // name with NoRegularity, regular 0, index 0 and NoLocation.
                this.functionName       =   (functionId == null) ? null                             : functionId.Name       ;
                this.functionRegularity =   (functionId == null) ? AssignerRegularity.NoRegularity  : functionId.Regularity ;
                this.functionRegular    =   (functionId == null) ? 0                                : functionId.Regular    ;
                this.functionIndex      =   (functionId == null) ? 0                                : functionId.Index      ;
                this.functionLocation   =   (functionId == null) ? AssignerFunctionLocation.NoLocation: functionId.Location   ;
                this.displayName        =   displayName                                                                        ;
                this.ignoreRegular      =   ignoreRegular                                                                      ;
            }

            public NetworkFunctionId FunctionId
            {
                get
                {
                    // A null name restores a null id; otherwise each read builds a new
                    // NetworkFunctionId from the stored fields.
                    if (functionName == null) return null;
                    return new NetworkFunctionId(functionName, functionRegularity, functionRegular, functionIndex, functionLocation);
                }
            }

            public string DisplayName { get { return displayName; } }

            public bool IgnoreRegular { get { return ignoreRegular; } }
        }
    }
}
