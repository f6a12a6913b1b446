/*
 * Reports true while at least one assigned function control shows a lit LED, and false otherwise.
 * Build creates EventAssignerControls: one for the configured function id, or, when valuesCount is
 * set, one for each regular that AssignerRegularityHelper.AllRegulars returns. It assigns each
 * control through Assigner.TheAssigner and subscribes to its DisplayChanged event.
 * OnDisplayChanged keeps the ids of lit controls in activeMessage and derives CurrentStatus from
 * whether that list is empty. Destroy unhooks the controls and clears both lists. All list access
 * sits under the pathCollection lock, and configuring from a memento or settings args rebuilds at
 * once.
 */
using System;
using System.Diagnostics.Contracts;
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.ConsoleIO;
using PRIRORA.ConsoleIO.FaderIO;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.EventManagement;
using ProtoBuf;

namespace EventManagement
{
	/// <summary>
	/// Event source host for firing actions on Function module events.
	/// </summary>
	internal class StreamProviderActivityService : PRIRORA.EventManagement.EventSourceHost
    {
        /// <summary>
        /// Prefix for generated control id names, followed by the regular number.
        /// </summary>
        private const string CategoryHeader = "FunctionEventSourceHost";

        /// <summary>
        /// Function to watch. If it is null, or its regularity or location is Undefined, Build
        /// assigns no controls.
        /// </summary>
        protected NetworkFunctionId propStoreCollection;
        /// <summary>
        /// Display name, which is only stored and round-tripped. Build does not read it.
        /// </summary>
        protected string rootWindow;
        /// <summary>
        /// When true, the stored Regular is ignored and every regular of the function's regularity
        /// is watched.
        /// </summary>
        protected bool valuesCount;

        /// <summary>
        /// Controls created by the last Build, kept so Destroy can unhook them.
        /// </summary>
        protected List<EventAssignerControl> containerID = new List<EventAssignerControl>();
        /// <summary>
        /// Ids of controls whose LED is currently not off. Each id appears at most once.
        /// </summary>
        protected List<ControlId> activeMessage = new List<ControlId>();
        /// <summary>
        /// Lock object guarding both lists across Build, Destroy and the display handler.
        /// </summary>
        private object pathCollection = new object();

		public StreamProviderActivityService(int categoryHeader, int containerInstance)
		: base(categoryHeader, containerInstance)
		{
		}

        public override void Build()
        {
            Destroy();

            base.Build();

            lock (pathCollection)
            {
                if (propStoreCollection != null
                && propStoreCollection.Regularity != AssignerRegularity.Undefined
                && propStoreCollection.Location != AssignerFunctionLocation.Undefined)
                {
                    int initialRegular = propStoreCollection.Regular;
                    // With valuesCount false this is just the configured regular. With it true, it
                    // is every value AllRegulars yields for the regularity.
                    IEnumerable<int> colIds = valuesCount ? AssignerRegularityHelper.AllRegulars(propStoreCollection.Regularity) : new[] { initialRegular };
                    foreach (int id in colIds)
                    {
                        // Per-regular ids copy name, regularity, index and location from the
                        // configured function, and substitute only the regular.
                        NetworkFunctionId functionId = valuesCount ? new NetworkFunctionId(propStoreCollection.Name, propStoreCollection.Regularity, id, propStoreCollection.Index, propStoreCollection.Location) : propStoreCollection;
                        // The control id joins the prefix and the regular, uses the Dummy
                        // regularity, and carries this event's routing ids.
                        var control = new EventAssignerControl(new ControlId(CategoryHeader + id, AssignerRegularity.Dummy, m_eventRoutingId, m_parentRoutingId));
                        control.DisplayChanged += OnDisplayChanged;
                        Assigner.TheAssigner.AssignById(control, functionId, propStoreCollection.Location);
                        containerID.Add(control);
                    }
                }
            }
        }

        public override void Destroy()
        {
            lock (pathCollection)
            {
                // Each control is unhooked and prepared for destroy before the list is dropped.
                foreach (var control in containerID)
                {
                    control.DisplayChanged -= OnDisplayChanged;
                    control.PrepareForDestroy();
                }

                activeMessage.Clear();
                containerID.Clear();
            }

            base.Destroy();
        }

        private void OnDisplayChanged(object sender, ValueEventArgs eventData)
        {
            var led = eventData as LedValueEventArgs;
            var control = sender as AssignableControl;
            // Only LED args whose status is not Off count as lit. Any other args count as off.
            bool status = led != null && led.LedStatus != LedStatus.Off;
            if (control != null)
            {
                lock (pathCollection)
                {
                    // Removing first and then re-adding keeps ids unique. For example, with two
                    // lit controls, one going off leaves a count of 1 and True; the second going
                    // off gives 0 and False.
                    activeMessage.Remove(control.Id);
                    if (status)
                    {
                        activeMessage.Add(control.Id);
                    }
                    CurrentStatus = (activeMessage.Count > 0) ? BoolValueEventArgs.True : BoolValueEventArgs.False;
                }
            }
            else if (sender is StreamProviderActivityService)
            {
                // Only InvokeTest passes this host as sender, so a test sets the status directly
                // without touching the list.
                CurrentStatus = (status) ? BoolValueEventArgs.True : BoolValueEventArgs.False;
            }
        }


        //
        // Test
        //
        public override void InvokeTest(bool on)
        {
            // Sends On or Off LED args with this host as sender, taking the direct branch in
            // OnDisplayChanged.
            OnDisplayChanged(this, on ? LedValueEventArgs.On : LedValueEventArgs.Off);
        }


        //
        // Memento interface.
        //

        /// <summary>
        /// Class to encapsulate the state of the object.
        /// This is used to allow the state to be saved/load in a single object.
        /// </summary>
        [ProtoContract]
        public class DirectoryFactoryActivityService : EventSourceHostMemento
        {
            /// <summary>
            /// The function id is stored as separate fields 1 to 5, followed by the display name
            /// and the all-regulars flag.
            /// </summary>
            [ProtoMember(1)]
            private readonly string headerProvider;

            [ProtoMember(2)]
            private readonly AssignerRegularity namesToken;

            [ProtoMember(3)]
            private readonly int colorDisposed;

            [ProtoMember(4)]
            private readonly int containerPosition;

            [ProtoMember(5)]
            private readonly AssignerFunctionLocation userDataCollection;

            [ProtoMember(6)]
            private readonly string fontPosition;

            [ProtoMember(7)]
            private readonly bool lastVersion;

            // Default constructor for serialization.
            public DirectoryFactoryActivityService()
            {
            }

            public DirectoryFactoryActivityService(int eventRoutingId, int parentRoutingId, NetworkFunctionId functionId, string displayName, bool propActivator)
            : base(eventRoutingId, parentRoutingId)
            {
                // A null function id is saved as a null name with Undefined or zero parts.
                headerProvider = functionId == null ? null : functionId.Name;
                namesToken = functionId == null ? AssignerRegularity.Undefined : functionId.Regularity;
                colorDisposed = functionId == null ? 0 : functionId.Regular;
                containerPosition = functionId == null ? 0 : functionId.Index;
                userDataCollection = functionId == null ? AssignerFunctionLocation.Undefined : functionId.Location;
                fontPosition = displayName;
                lastVersion = propActivator;
            }

            public NetworkFunctionId ListPartition
            {
                // A null name gives back a null function id, so "no function" round-trips.
                get { return headerProvider == null ? null : new NetworkFunctionId(headerProvider, namesToken, colorDisposed, containerPosition, userDataCollection); }
            }

            public string DeployLine { get { return fontPosition; } }

            public bool DeployActivator { get { return lastVersion; } }
        }


        public override void ConfigureFromMemento(PRIRORA.EventManagement.EventModuleHost.EventModuleHostMemento memento,        PRIRORA.EventManagement.Event owner)
        {
            var m = memento as DirectoryFactoryActivityService;
            if (m != null)
            {
                this.propStoreCollection = m.ListPartition;
                this.rootWindow = m.DeployLine;
                this.valuesCount = m.DeployActivator;

                // Unlike the MIDI and GPI hosts, this one rebuilds at once, because the controls
                // depend on the function id.
                Build();
            }
        }

        /// <summary>
        /// Configuration from detached event object
        /// </summary>
        public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, PRIRORA.EventManagement.Event owner)
        {
            var a = args as FunctionEventSourceSettingsValueEventArgs;
            if (a != null)
            {
                this.propStoreCollection = a.FunctionId;
                this.rootWindow = a.DisplayName;
                this.valuesCount = a.IgnoreRegular;

                Build();
            }
        }

        public override PRIRORA.EventManagement.EventModuleHost.EventModuleHostMemento CreateMemento()
        {
            return new DirectoryFactoryActivityService(m_eventRoutingId, m_parentRoutingId, this.propStoreCollection, this.rootWindow, this.valuesCount);
        }

        public override EventModuleSettingsValueEventArgs CollateEventArgs()
        {
            return new FunctionEventSourceSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, this.propStoreCollection, this.rootWindow, this.valuesCount);
        }
    }
}
