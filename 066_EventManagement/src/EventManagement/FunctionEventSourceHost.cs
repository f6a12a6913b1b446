using System;
using System.Collections.Generic;
using ProtoBuf;
using PRIRORA.AssignerLib;
using PRIRORA.EventManagement;
using static PRIRORA.EventManagement.EventModuleHost;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.Severity;
namespace EventManagement
{
    /// <summary>
    /// An EventSourceHost that triggers on Functions.
    /// Note - if the regular is ignored, the regular specified in the Function Id configured in the Event Source
    /// config is not used, and all regulars that are part of the regularity specified are monitored.
    /// </summary>
    internal class FunctionEventSourceHost : EventSourceHost
    {
        private const string TypeName = "FunctionEventSourceHost";

        #region Member Variables

        private object syncLock = new object();
        protected PRIRORA.NetworkTypes.NetworkFunctionId functionId;

        /// <summary>
        /// The display name of the Function Id.
        /// </summary>
        protected string displayName;

        /// <summary>
        /// The assigner controls registered for the Function.
        /// </summary>
        protected List<EventAssignerControl> assignerControls = new List<EventAssignerControl>();

        /// <summary>
        /// A flag indicating whether to ignore the regular.
        /// </summary>
        protected bool ignoreRegular;

        /// <summary>
        /// The assigner control ids of the assigner controls that have been activated.
        /// </summary>
        protected List<ControlId> activeControlIds = new List<ControlId>();

        #endregion

        #region Construction

        public FunctionEventSourceHost(int eventRoutingId, int parentRoutingId, SeverityTraceSource traceSource)
            : base(eventRoutingId, parentRoutingId, traceSource)
        {
        }
        #endregion

        #region EventSourceHost

        protected override string DebugTracableTypeName
        {
            get { return FunctionEventSourceHost.TypeName; }
        }

        /// <summary>
        /// Rebuilds the registrations from the current settings. Destroy runs first so that every
        /// earlier assigner control is unhooked and cleared; otherwise each Update would add
        /// another set of controls and the same Function would report several times.
        /// </summary>
        protected override void Update()
        {
            Destroy();

            base.Update();

            lock (syncLock)
            {
                // Only a Function with a real regularity and a location other than Library is
                // registered. A null id, a NONE regularity or a Library location leaves
                // assignerControls empty, so the status is never driven by an assigner control.
                if (functionId != null &&
                    (functionId.Regularity != AssignerRegularity.NONE) &&
                    functionId.Location != AssignerFunctionLocation.Library)
                {
                    // valid Functionid
                    int regular = functionId.Regular;
                    // If the regular is not ignored, then use the Regular set; otherwise build the list from the regularity
                    IEnumerable<int> regulars = !ignoreRegular ? (IEnumerable<int>)new int[] { regular } : functionId.Regularity.AllRegulars();

                    foreach (int callbackRegular in regulars)
                    {
                        // if the regular is ignored, then we must search all regulars in the regularity so the relevant data
                        // is registered
                        var id = this.ignoreRegular ? new NetworkFunctionId(functionId.Name, functionId.Regularity, callbackRegular, functionId.Index, functionId.Location) : this.functionId;
                        // The control id embeds the regular in its name (for example TypeName plus
                        // "3"), so the controls of one host stay distinct from each other in
                        // activeControlIds.
                        var aec = new EventAssignerControl(new ControlId(TypeName + callbackRegular.ToString(), AssignerRegularity.EVENT_EVENTSOURCEHOST_SESSION_INITIALIZED, m_eventRoutingId, m_parentRoutingId));
                        // The handler is attached before AssignById, so a display change raised
                        // during assignment is not missed.
                        aec.DisplayChanged += this.OnFunctionDisplayChanged;
                        Assigner.TheAssigner.AssignById(aec, id);
                        this.assignerControls.Add(aec);
                    }
                }
            }
        }

        /// <summary>
        /// Prepares this EventSourceHost for destruction.
        /// </summary>
        public override void Destroy()
        {
            // The same lock as Update and the display handler, so a display change cannot touch
            // the lists while they are being torn down.
            lock (this.syncLock)
            {
                foreach (EventAssignerControl aec in this.assignerControls)
                {
                    // Handlers are detached before PrepareForDestroy, so a late display change
                    // from a dying control cannot alter the status.
                    aec.DisplayChanged -= this.OnFunctionDisplayChanged;
                    aec.PrepareForDestroy();
                }
                // activeControlIds is cleared along with the controls; ids left over from old
                // controls would otherwise keep the status true after a rebuild.
                this.activeControlIds.Clear();
                this.assignerControls.Clear();
            }

            base.Destroy();
        }

        /// <summary>
        /// Called when the Function control changes value.
        /// </summary>
        /// <param name="sender">The control that changed.</param> 
        /// <param name="e">The new value.</param>
        private void OnFunctionDisplayChanged(object sender, ValueEventArgs e)
        {
            var lea = e as LedValueEventArgs;
            var ac = sender as AssignableControl;
            // Any LED state other than LED_OFF counts as active. Args that are not
            // LedValueEventArgs count as inactive.
            var isActive = lea != null && lea.LedStatus != LedStatus.LED_OFF;

            if (ac != null)
            {
                lock (this.syncLock)
                {
                    // Remove then conditional Add keeps each control id in the list at most once,
                    // however many repeated "on" updates arrive.
                    this.activeControlIds.Remove(ac.Id);
                    if (isActive)
                    {
                        this.activeControlIds.Add(ac.Id);
                    }
                    // The status is an OR over all monitored regulars: true while at least one
                    // control is lit, false only when the last one goes off.
                    this.SetCurrentStatus(this.activeControlIds.Count > 0 ? BoolValueEventArgs.True : BoolValueEventArgs.False);
                }
            }
            else if (sender is FunctionEventSourceHost)
            {
                this.SetCurrentStatus(isActive ? BoolValueEventArgs.True : BoolValueEventArgs.False);
            }
        }

        /// <summary>
        /// Operational test of the EventSourceHost.
        /// </summary>
        /// <param name="on">True or false to test on or off.</param>
        public override void InvokeTest(bool on)
        {
            // Drives the display handler with the host as sender, so the test path bypasses the
            // per-control bookkeeping.
            this.OnFunctionDisplayChanged(this, on ? LedValueEventArgs.On : LedValueEventArgs.Off);
        }

        /// <summary>
        /// Configures this EventSourceHost based on the memento.
        /// </summary>
        /// <param name="memento">Memento containing all settings of the EventSourceHost.</param>
        /// <param name="owner">Owner of the event using this event source host, or null.</param>
        public override void ConfigureFromMemento(EventModuleHostMemento memento, PRIRORA.EventManagement.Event owner, bool isFromFileImport)
        {
            base.ConfigureFromMemento(memento, owner, isFromFileImport);

            var mem = memento as FunctionEventSourceHostMemento;
            if (mem != null)
            {
                functionId = mem.FunctionId;
                displayName = mem.DisplayName;
                ignoreRegular = mem.IgnoreRegular;
                // The settings are stored first and then applied through UpdateIfAllowed, which
                // may rebuild the registrations.
                UpdateIfAllowed();
            }
        }

        /// <summary>
        /// Configures this EventSourceHost based on the event args.
        /// </summary>
        /// <param name="args">The event args.</param>
        /// <param name="owner">Owner of the event using this event source host, or null.</param>
        public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, PRIRORA.EventManagement.Event owner)
        {
            base.ConfigureFromEventArgs(args, owner);

            var args2 = args as FunctionEventSourceSettingsValueEventArgs;
            if (args2 != null)
            {
                this.functionId = args2.FunctionId;
                this.displayName = args2.DisplayName;
                this.ignoreRegular = args2.IgnoreRegular;
                this.UpdateIfAllowed();
            }
        }

        /// <summary>
        /// Creates a memento of this EventSourceHost's settings.
        /// </summary>
        /// <returns>The Memento of the settings.</returns>
        public override EventModuleHostMemento CreateMemento()
        {
            return new FunctionEventSourceHostMemento(m_eventRoutingId, m_parentRoutingId, this.functionId, this.displayName, this.ignoreRegular, this.SourceStatusIsIgnored, this.SourceIsEventTally);
        }

        /// <summary>
        /// Creates event args of this EventSourceHost's settings.
        /// </summary>
        /// <returns></returns>
        public override EventModuleSettingsValueEventArgs CollateEventArgs()
        {
            return new FunctionEventSourceSettingsValueEventArgs(m_eventRoutingId,
                                                                  m_parentRoutingId,
                                                                  IsEnabled,
                                                                  CurrentStatusBool,
                                                                  functionId,
                                                                  displayName,
                                                                  ignoreRegular,
                                                                  SourceStatusIsIgnored,
                                                                  SourceIsEventTally);
        }

        #endregion

        #region Memento

        /// <summary>
        /// The Function id is flattened into separate fields for protobuf. Field numbers 1 to 7 are
        /// part of the stored format and must not be renumbered.
        /// </summary>
        [ProtoContract]
        public class FunctionEventSourceHostMemento : PRIRORA.EventManagement.EventSourceHost.EventSourceHostMemento
        {
            /// <summary>
            /// The Function name
            /// </summary>
            [ProtoMember(1)]
            private readonly string name;

            /// <summary>
            /// The Function regularity
            /// </summary>
            [ProtoMember(2)]
            private readonly AssignerRegularity regularity;

            /// <summary>
            /// The Function regular
            /// </summary>
            [ProtoMember(3)]
            private readonly int regular;

            /// <summary>
            /// The Function index
            /// </summary>
            [ProtoMember(4)]
            private readonly int index;

            /// <summary>
            /// The Function location
            /// </summary>
            [ProtoMember(5)]
            private readonly AssignerFunctionLocation location;

            /// <summary>
            /// The Function Id display name
            /// </summary>
            [ProtoMember(6)]
            private readonly string displayName;

            /// <summary>
            /// Indicates whether to ignore regulars
            /// </summary>
            [ProtoMember(7)]
            private readonly bool ignoreRegular;

            #region Construction

            public FunctionEventSourceHostMemento()
            {
            }

            public FunctionEventSourceHostMemento(int eventRoutingId, int parentRoutingId, NetworkFunctionId functionId, string displayName,
                                                  bool ignoreRegular, bool sourceStatusIsIgnored, bool sourceIsEventTally)
                : base(eventRoutingId, parentRoutingId, sourceStatusIsIgnored, sourceIsEventTally, false)
            {
                name = functionId?.Name;
                // A null functionId is saved as a null name with defaults (NONE, 0, 0, Library).
                // The FunctionId property uses the null name to give back null.
                regularity = functionId?.Regularity ?? AssignerRegularity.NONE;
                regular = functionId?.Regular ?? 0;
                index = functionId?.Index ?? 0;
                location = functionId?.Location ?? AssignerFunctionLocation.Library;
                this.displayName = displayName;
                this.ignoreRegular = ignoreRegular;
            }

            #endregion

            #region Properties

            /// <summary>
            /// Returns the generated NetworkFunctionId
            /// </summary>
            public NetworkFunctionId FunctionId
            {
                get
                {
                    // A null name means no Function was configured, so null is returned rather
                    // than an id built from the default fields.
                    if (this.name == null)
                    {
                         return null;
                    }
                    return new NetworkFunctionId(name, regularity, regular, index, location);
                }
            }

            public string DisplayName
            {
                get { return displayName; }
            }

            /// <summary>
            /// Accesses whether to ignore regulars
            /// </summary>
            public bool IgnoreRegular
            {
                get { return ignoreRegular; }
            }

            #endregion
        }

        #endregion
    }


}
