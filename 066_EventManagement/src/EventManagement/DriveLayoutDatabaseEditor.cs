/*
 * Drives a set of assigned console function controls from a boolean event status. Settings come
 * either from a stored memento or from settings event args; both paths copy the function ID,
 * display name, option and ignore-regular flag into fields and then call Build. Build releases the
 * previous controls and creates one EventAssignerControl per regular, assigning each through the
 * shared assigner and keeping it in a dictionary keyed by function ID. Fire maps the current
 * boolean value through the option into on, off or press sequences sent to every held control.
 * CreateMemento and CollateEventArgs carry the same four settings back out.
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
    ///
    /// <summary>
    /// Event destination host that drives assigned console functions.
    /// </summary>
    ///
    class DriveLayoutDatabaseEditor
        : EventDestinationHost
    {
        ///
        /// <summary>
        /// Name prefix of the controls created for the assigned functions.
        /// </summary>
        ///
        private const string ControlName = "FunctionEventDestinationHost";

        #region Properties

        ///
        /// <summary>
        /// Assigner ID
        /// </summary>
        ///
        protected NetworkFunctionId functionId;

        ///
        /// <summary>
        /// Display name
        /// </summary>
        ///
        protected string displayName;

        ///
        /// <summary>
        /// Destination option
        /// </summary>
        ///
        protected FunctionDestinationOption option;

        ///
        /// <summary>
        /// <c>true</c> if the function is assigned on all regulars.
        /// </summary>
        ///
        protected bool ignoreRegular;

        #endregion

        #region Variables

        ///
        /// <summary>
        /// Controls assigned to the functions, by function ID.
        /// </summary>
        ///
        protected readonly Dictionary<NetworkFunctionId, EventAssignerControl> assignerControls
            = new Dictionary<NetworkFunctionId, EventAssignerControl>();

        #endregion

        #region Constructors

        public DriveLayoutDatabaseEditor(int eventRoutingId, int parentRoutingId, SeverityTraceSource traceSource)
            : base(eventRoutingId, parentRoutingId, traceSource)
        {
            // Fire is the default option, so an unconfigured host passes its input straight
            // through as on or off.
            option = FunctionDestinationOption.Fire;
        }

        #endregion

        #region Methods

        ///
        /// <summary>
        /// Performs building operations
        /// </summary>
        ///
        public override void Build()
        {
            // Releasing the old controls first empties the dictionary, so a rebuild after
            // reconfiguration does not leave stale assignments or hit a duplicate key in the Add
            // below.
            Destroy();

            base.Build();

            // Controls are created only for a complete function ID. A null ID, regularity None or
            // NoLocation leaves the dictionary empty, so Fire sends nothing.
            if (functionId != null && functionId.Regularity != AssignerRegularity.None && functionId.Location != AssignerFunctionLocation.NoLocation)
            {
                var regular = functionId.Regular;

                // With ignoreRegular set, one control is made for each regular that AllRegulars
                // returns for the function's regularity. Otherwise a single-element array holds
                // the configured regular.
                var allRegulars = ignoreRegular ? AssignerRegularityHelper.AllRegulars(functionId.Regularity) : new [] { regular };

                foreach (var currRegular in allRegulars)
                {
                    // Each per-regular ID keeps the name, regularity, index and location and
                    // substitutes only the current regular. This lets every control be assigned to
                    // its own function instance.
                    var localFunctionId = ignoreRegular
                        ? new NetworkFunctionId(functionId.Name, functionId.Regularity,
                            currRegular, functionId.Index, functionId.Location)
                        : functionId;

                    // The control name is the prefix plus the regular; regular 3 gives
                    // "FunctionEventDestinationHost3". The control carries this host's event and
                    // parent routing IDs.
                    var assignerControl = new
                        EventAssignerControl(new ControlId(ControlName + currRegular, AssignerRegularity.Standard,
                            m_eventRoutingId, m_parentRoutingId));

                    Assigner.TheAssigner.AssignById(assignerControl, localFunctionId, functionId.Location);

                    // The control is kept so that Fire can send to it and Destroy can release it
                    // later.
                    assignerControls.Add(localFunctionId, assignerControl);
                }
            }
        }

        /// <summary>
        /// Prepares control for destruction.
        /// </summary>
        public override void Destroy()
        {
            // Each control is prepared for destruction before the dictionary is cleared, because
            // the dictionary holds the only references this host has.
            foreach (var assignerControl in assignerControls.Values)
            {
                assignerControl.PrepareForDestroy();
            }
            assignerControls.Clear();
            base.Destroy();
        }

        protected override void Fire()
        {
            // Statuses that are not boolean are ignored.
            if (CurrentStatus is BoolValueEventArgs)
            {
                var boolVar = (CurrentStatus as BoolValueEventArgs).BoolValue;

                // A true input sends On under Fire, Off under Invert, Off under FirePressInvert,
                // On under FireRelease, and a PrePress, Press, Release sequence under FirePress. A
                // false input sends Off under Fire and On under Invert, and nothing under the
                // three press options. Any other option sends nothing.
                switch (option)
                {
                    case FunctionDestinationOption.Fire:
                        SwitchAll(boolVar);
                        break;
                    case FunctionDestinationOption.Invert:
                        SwitchAll(!boolVar);
                        break;
                    case FunctionDestinationOption.FirePress:
                        if (boolVar)
                            PulseAll();
                        break;
                    case FunctionDestinationOption.FireRelease:
                        if (boolVar)
                            SwitchOnAll();
                        break;
                    case FunctionDestinationOption.FirePressInvert:
                        if (boolVar)
                            SwitchOffAll();
                        break;
                }
            }
        }

        ///
        /// <summary>
        /// Reconfigures this object from an immutable memento.
        /// </summary>
        /// <param name="memento"></param>
        /// <param name="owner"></param>
        ///
        public override void ConfigureFromMemento(EventModuleHostMemento memento, Event owner)
        {
            // A memento of another type is ignored, which leaves the current settings and controls
            // unchanged.
            var hostMemento = memento as AssistantCollectionDatabaseEditor;
            if (hostMemento != null)
            {
                // ViewDomain rebuilds the function ID from its stored parts, or yields null when
                // no name was stored.
                functionId = hostMemento.ViewDomain;
                displayName = hostMemento.UncheckAddin;
                option = hostMemento.CloseAction;
                ignoreRegular = hostMemento.PublishIcon;

                // Rebuilding here makes the new function ID and regular selection take effect at
                // once.
                Build();
            }
        }

        ///
        /// <summary>
        /// Configures this object from event args.
        /// </summary>
        /// <param name="args"></param>
        ///
        public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, Event owner)
        {
            var destinationSettings = args as FunctionEventDestinationSettingsValueEventArgs;
            if (destinationSettings != null)
            {
                functionId = destinationSettings.FunctionId;
                displayName = destinationSettings.DisplayName;
                option = destinationSettings.Option;
                ignoreRegular = destinationSettings.IgnoreRegular;

                // As with the memento path, the controls are rebuilt at once for the new settings.
                Build();
            }
        }

        public override EventModuleHostMemento CreateMemento()
        {
            // The memento flattens the function ID into primitive fields so that it can be
            // serialized.
            return new AssistantCollectionDatabaseEditor(
                m_eventRoutingId, m_parentRoutingId, functionId, displayName, option, ignoreRegular);
        }

        public override EventModuleSettingsValueEventArgs
            CollateEventArgs()
        {
            return
                new FunctionEventDestinationSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, functionId, displayName,
                    option, ignoreRegular);
        }

        /// <summary>
        /// Each control receives the full three-step sequence before the next control is sent
        /// anything.
        /// </summary>
        private void PulseAll()
        {
            foreach (var currEvents in assignerControls)
            {
                currEvents.Value.Send(SwitchValueEventArgs.PrePress);
                currEvents.Value.Send(SwitchValueEventArgs.Press);
                currEvents.Value.Send(SwitchValueEventArgs.Release);
            }
        }

        private void SwitchOnAll()
        {
            foreach (var currEvents in assignerControls)
            {
                currEvents.Value.Send(SwitchValueEventArgs.On);
            }
        }

        private void SwitchOffAll()
        {
            foreach (var currEvents in assignerControls)
            {
                currEvents.Value.Send(SwitchValueEventArgs.Off);
            }
        }

        private void SwitchAll(bool on)
        {
            if (on)
                SwitchOnAll();
            else
                SwitchOffAll();
        }

        #endregion

        /// <summary>
        /// Upgrades from previous version data where the option was <see cref="FunctionDestinationOption"/>.Listen.
        /// </summary>
        /// <param name="oldMajorVersion">The old major version.</param>
        /// <param name="oldMinorVersion">The old minor version.</param>
        public override void UpdateData(int oldMajorVersion, int oldMinorVersion)
        {
            // This only applies to data saved with version 1.1 or earlier;
            // the obsolete Listen option is mapped to FirePress.
            if (oldMajorVersion < 1 || (oldMajorVersion == 1 && oldMinorVersion <= 1))
            {
                // Only the Listen value is rewritten; every other option is kept as stored.
                if (option == FunctionDestinationOption.Listen)
                    option = FunctionDestinationOption.FirePress;
            }
        }

        #region Nested type: AssistantCollectionDatabaseEditor

        /// <summary>
        /// Serialized with protobuf-net, where the member tag numbers, not declaration order,
        /// define the stored format. Regularity is tag 2 even though it is declared last.
        /// Renumbering any tag would misread data that was saved earlier.
        /// </summary>
        [ProtoContract]
        public class AssistantCollectionDatabaseEditor : EventDestinationHostMemento
        {
            #region Variables

            [ProtoMember(1)] private readonly string functionName;

            [ProtoMember(3)] private readonly int regular;

            [ProtoMember(4)] private readonly int index;

            [ProtoMember(5)] private readonly AssignerFunctionLocation location;

            [ProtoMember(6)] private readonly string displayName;

            [ProtoMember(7)] private readonly FunctionDestinationOption option;

            [ProtoMember(8)] private readonly bool ignoreRegular;

            [ProtoMember(2)] private readonly AssignerRegularity regularity;

            #endregion

            /// <summary>
            /// protobuf-net uses this constructor when creating the instance, before it fills the
            /// readonly fields from stored data.
            /// </summary>
            public AssistantCollectionDatabaseEditor()
            {
            }

            /// <summary>
            /// A null function ID is stored as a null name, regularity None, regular 0, index 0 and
            /// NoLocation. The null name is what lets ViewDomain give back null.
            /// </summary>
            public AssistantCollectionDatabaseEditor(int eventRoutingId, int parentRoutingId, NetworkFunctionId functionId, string displayName,
                FunctionDestinationOption option, bool ignoreRegular)
                : base(eventRoutingId, parentRoutingId)
            {
                functionName = functionId == null ? null : functionId.Name;
                regularity = functionId == null ? AssignerRegularity.None : functionId.Regularity;
                regular = functionId == null ? 0 : functionId.Regular;
                index = functionId == null ? 0 : functionId.Index;
                location = functionId == null ? AssignerFunctionLocation.NoLocation : functionId.Location;
                this.displayName = displayName;
                this.option = option;
                this.ignoreRegular = ignoreRegular;
            }

            /// <summary>
            /// A new NetworkFunctionId is built on every read, so the result is never the instance
            /// that was passed to the constructor.
            /// </summary>
            public NetworkFunctionId ViewDomain
            {
                get
                {
                    if (functionName == null) return null;

                    return new NetworkFunctionId(functionName, regularity, regular, index, location);
                }
            }

            public string UncheckAddin
            {
                get { return displayName; }
            }

            public FunctionDestinationOption CloseAction
            {
                get { return option; }
            }

            public bool PublishIcon
            {
                get { return ignoreRegular; }
            }
        }

        #endregion
    }
}
