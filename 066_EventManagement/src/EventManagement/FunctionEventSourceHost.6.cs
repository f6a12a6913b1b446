/*
 * Turns the lit state of an assigner function's display into a boolean event status. Build, under
 * a lock, creates an EventAssignerControl for the configured regular, or for every regular of the
 * function's regularity when ignoreRegular is set. It assigns each control to the function through
 * Assigner.TheAssigner and listens to its DisplayChanged. OnDisplayChanged tracks which control
 * ids are lit, and the status is true while at least one is. Configuring from a memento or
 * settings args stores the function id, display name and flag and rebuilds at once; Destroy
 * unhooks and releases every control.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;
using PRIRORA.AssignerLib;
using PRIRORA.EventManagement;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;

namespace EventManagement
{
    class FunctionEventSourceHost : EventSourceHost
    {
        /// <summary>
        /// The prefix plus the regular number names each control, for example
        /// "FunctionEventSourceHost3" for regular 3, so the controls for different regulars get
        /// distinct ids.
        /// </summary>
        private const string ControlIdPrefix = "FunctionEventSourceHost";
        protected NetworkFunctionId sourceFunctionId;
        /// <summary>
        /// Carried through mementos and settings args; Build does not read it.
        /// </summary>
        protected string displayName;
        protected bool ignoreRegular;

        /// <summary>
        /// The controls made by the last Build, and the ids of those currently lit; both are
        /// guarded by syncRoot.
        /// </summary>
        protected List<EventAssignerControl> controls = new List<EventAssignerControl>();
        protected List<ControlId> activeControlIds = new List<ControlId>();

        /// <summary>
        /// Build, Destroy and OnDisplayChanged take this lock so neither list changes while another
        /// of them walks it.
        /// </summary>
        private readonly Object syncRoot = new Object();

        [ProtoContract]
        public class FunctionEventSourceHostMemento :
            EventSourceHostMemento
        {
            /// <summary>
            /// The function id is stored as five separate protobuf fields, and FunctionId
            /// reassembles it.
            /// </summary>
            [ProtoMember(1)]
            private readonly string functionName;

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
            private readonly bool ignoreRegular;

            // Required for protobuf-net
            public FunctionEventSourceHostMemento()
            {
            }

            public FunctionEventSourceHostMemento(int eventRoutingId, int parentRoutingId,
                NetworkFunctionId functionId, string displayName, bool ignoreRegular)
                : base(eventRoutingId, parentRoutingId)
            {
                // A null id stores a null name and zeros; FunctionId then gives back null, because
                // it checks only the name.
                this.functionName = functionId == null ? null : functionId.Name;
                this.regularity = functionId == null ? 0 : functionId.Regularity;
                this.regular = functionId == null ? 0 : functionId.Regular;
                this.index = functionId == null ? 0 : functionId.Index;
                this.location = functionId == null ? 0 : functionId.Location;
                this.displayName = displayName;
                this.ignoreRegular = ignoreRegular;
            }

            public NetworkFunctionId FunctionId
            {
                get
                {
                    // A null name means no function was saved, so after reload Build creates no
                    // controls.
                    return functionName == null ? null : new NetworkFunctionId(functionName, regularity,
                    regular, index, location);
                }
            }

            public string DisplayName
            {
                get { return displayName; }
            }

            public bool IgnoreRegular
            {
                get { return ignoreRegular; }
            }
        }

        public FunctionEventSourceHost(int eventRoutingId, int parentRoutingId)
            : base(eventRoutingId, parentRoutingId)
        {
        }

        public override void Build()
        {
            Destroy();

            base.Build();

            lock (syncRoot)
            {
                // A function id with zero regularity or location produces no controls at all.
                if ((sourceFunctionId != null) && (sourceFunctionId.Regularity != 0) &&
                    (sourceFunctionId.Location != 0))
                {
                    int rate = sourceFunctionId.Regular;

                    // With ignoreRegular false and Regular 2, the loop runs once for 2; with it
                    // true, it runs once for each regular AllRegulars returns, and each gets its
                    // own id copy.
                    IEnumerable<int> iterRegulars = (!ignoreRegular)
                        ? new[] { rate }
                        : AssignerRegularityHelper.AllRegulars(sourceFunctionId.Regularity);

                    foreach (int regular in iterRegulars)
                    {
                        NetworkFunctionId functionId;
                        if (ignoreRegular)
                        {
                            functionId = new NetworkFunctionId(
                                sourceFunctionId.Name, sourceFunctionId.Regularity, regular,
                                sourceFunctionId.Index, sourceFunctionId.Location);
                        }
                        else
                        {
                            // Here the loop value equals sourceFunctionId.Regular, so the stored
                            // id is used unchanged.
                            functionId = sourceFunctionId;
                        }

                        var methodControl = new EventAssignerControl(
                            new ControlId(
                                ControlIdPrefix + regular,
                                AssignerRegularity.TitleBar,
                                EventRoutingId, ParentRoutingId));

                        // The handler is attached before AssignById, so any DisplayChanged raised
                        // during assignment is handled too; the lock can be re-entered on the same
                        // thread.
                        methodControl.DisplayChanged += OnDisplayChanged;
                        Assigner.TheAssigner.AssignById(methodControl,
                            functionId, sourceFunctionId.Location);

                        controls.Add(methodControl);
                    }
                }
            }
        }

        public override void Destroy()
        {
            lock (syncRoot)
            {
                foreach (EventAssignerControl methodControl in controls)
                {
                    // The handler is detached before PrepareForDestroy, so the released control
                    // can no longer change this host's status.
                    methodControl.DisplayChanged -= OnDisplayChanged;
                    methodControl.PrepareForDestroy();
                }
                activeControlIds.Clear();
                controls.Clear();
            }

            base.Destroy();
        }

        private void OnDisplayChanged(object sender, ValueEventArgs e)
        {
            var ledArgs = e as LedValueEventArgs;
            var assignableControl = sender as AssignableControl;
            // Only LED args with a status other than None count as lit; any other args type counts
            // as off.
            bool value = (ledArgs != null) && (!(ledArgs.LedStatus == LedStatus.None));
            
            if (assignableControl != null)
            {
                lock (syncRoot)
                {
                    // Removing before adding keeps each id in the list at most once, so repeated
                    // "on" events from one control count once. For example, with two lit controls,
                    // one going off leaves a count of 1 and the status stays true.
                    activeControlIds.Remove(assignableControl.Id);
                    if (value)
                    {
                        activeControlIds.Add(assignableControl.Id);
                    }

                    CurrentStatus = ((activeControlIds.Count > 0) ? BoolValueEventArgs.True : BoolValueEventArgs.False);
                }
            }
            else
            {
                // Tests pass the host itself as sender; the status then follows the value directly
                // and the active set is left alone.
                var sourceHost = sender as FunctionEventSourceHost;
                if (sourceHost != null)
                {
                    CurrentStatus = value ? BoolValueEventArgs.True : BoolValueEventArgs.False;
                }
            }
        }

        // Methods

        public override void InvokeTest(bool on)
        {
            // Passing this as sender takes the test branch of OnDisplayChanged.
            OnDisplayChanged(this, on ? LedValueEventArgs.On : LedValueEventArgs.Off);
        }

        public override void ConfigureFromMemento(EventModuleHost.EventModuleHostMemento memento, Event owner)
        {
            var functionEventSourceMemento = memento as FunctionEventSourceHostMemento;
            if (functionEventSourceMemento != null)
            {
                sourceFunctionId = functionEventSourceMemento.FunctionId;
                displayName = functionEventSourceMemento.DisplayName;
                ignoreRegular = functionEventSourceMemento.IgnoreRegular;

                // The rebuild happens at once, so the controls follow the new function without a
                // separate Build call.
                Build();
            }
        }

        public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, Event owner)
        {
            var functionEventArgs = args as FunctionEventSourceSettingsValueEventArgs;
            if ((functionEventArgs != null))
            {
                sourceFunctionId = functionEventArgs.FunctionId;
                displayName = functionEventArgs.DisplayName;
                ignoreRegular = functionEventArgs.IgnoreRegular;

                Build();
            }
        }

        public override EventModuleHost.EventModuleHostMemento CreateMemento()
        {
            return new FunctionEventSourceHostMemento(EventRoutingId, ParentRoutingId,
                sourceFunctionId, displayName, ignoreRegular);
        }

        public override EventModuleSettingsValueEventArgs CollateEventArgs()
        {
            return new FunctionEventSourceSettingsValueEventArgs(EventRoutingId, ParentRoutingId,
                sourceFunctionId, displayName, ignoreRegular);
        }
    }
}
