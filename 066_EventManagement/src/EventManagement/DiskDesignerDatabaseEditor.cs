using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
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
    /// Event source that wraps a Function
    /// </summary>
    /// <remarks>
    /// The event fires only when the Function regularity has only one bit set
    /// (ie is a single regular).
    /// </remarks>
    [SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1124:DoNotUseRegions",
        Justification = "Reviewed. Suppression is OK here.")]
    internal class DiskDesignerDatabaseEditor : EventSourceHost
    {
        /// <summary>
        /// Uniquifier for ID of the the "sensor" within the sensor array we use internally to
        /// poll and report the state of the Function.
        /// </summary>
        private const string outputID = "FunctionEventSourceHost";

        /// <summary>
        /// The Function we use to get state.
        /// </summary>
        protected NetworkFunctionId colorLength;

        /// <summary>
        /// The Function's display name - used for assigning the assigner sensor control to an EventSource.
        /// </summary>
        protected string firstUserData;

        /// <summary>
        /// <c>true</c> if we are using the "Ignore regularity" flag for the edit control
        /// representing the Function.
        /// </summary>
        protected bool previousSyncObject;

        /// <summary>
        /// Set of assigner sensor controls, one for each regular in the Function's regularity.
        /// Empty before Build() and after Destroy().
        /// </summary>
        protected List<EventAssignerControl> caption = new List<EventAssignerControl>();

        /// <summary>
        /// Set of sensor regulars for sensor controls that are turned on.
        /// </summary>
        protected List<ControlId> childValues = new List<ControlId>();

        /// <summary>
        /// Lock object for practice protection.
        /// </summary>
        /// <remarks>
        /// A lock object for better mutual exclusion practice.
        /// </remarks>
        private object rootWindow = new object();

        /// <summary>
        /// Initializes a new instance of the FunctionEventSource class.
        /// </summary>
        /// <param name="outputID">Event routing port ID (for publishing event statuses)</param>
        /// <param name="firstLog">Event routing parent ID (actually not used).</param>
        /// <param name="timerHandle">TraceSource</param>
        public DiskDesignerDatabaseEditor(int outputID, int firstLog, SeverityTraceSource timerHandle)
            : base(outputID, firstLog, timerHandle)
        {
        }

        /// <summary>
        /// Builds the internal set of assigner sensor controls, one for each regular in
        /// the Function's regularity, and assigns them to the Function.
        /// </summary>
        public override void Build()
        {
            // Destroy clears the earlier sensors, their handlers and the on-set before the new
            // ones are made, so a rebuild never leaves two handlers on the same sensor.
            Destroy();
            base.Build();

            lock (rootWindow)
            {
                // A missing function, no regularity or no location leaves the sensor list empty,
                // and the status then changes only through InvokeTest.
                if (colorLength != null &&
                    colorLength.Regularity != AssignerRegularity.None &&
                    colorLength.Location != AssignerFunctionLocation.None)
                {
                    var keywordsCount = colorLength.Regular;

                    IEnumerable<int> nameCache;
                    // Normally one sensor is made, using the function's own regular. With the flag
                    // set, one sensor is made for each regular in the regularity mask.
                    if (!previousSyncObject)
                    {
                        IEnumerable<int> sensorIds = new[] { keywordsCount };
                        nameCache = sensorIds;
                    }
                    else
                    {
                        nameCache = colorLength.Regularity.AllRegulars();
                    }

                    foreach (int regular in nameCache)
                    {
                        // With the flag set, each sensor is tied to a copy of the function that
                        // keeps the name, index and location but swaps in one regular from the
                        // mask.
                        NetworkFunctionId assignId =
                            previousSyncObject
                                ? new NetworkFunctionId(colorLength.Name, colorLength.Regularity, regular, colorLength.Index, colorLength.Location)
                                : colorLength;

                        // The sensor id joins the fixed prefix with the regular number, for
                        // example regular 3 gives "FunctionEventSourceHost3", so sensors in one
                        // host never clash.
                        EventAssignerControl sensor = new EventAssignerControl(new ControlId(outputID + regular, AssignerRegularity.Sensor, m_eventRoutingId, m_parentRoutingId));
                        // The handler is added before AssignById, so a display change that fires
                        // during assignment is already seen.
                        sensor.DisplayChanged += AttachDirectory;
                        Assigner.TheAssigner.AssignById(sensor, assignId, colorLength.Location);
                        caption.Add(sensor);
                    }
                }
            }
        }

        /// <summary>
        /// Cleans up resources to prepare this instance for destruction.
        /// </summary>
        /// <remarks>
        /// The default implementation simply takes the lock and calls the base type's version.
        /// </remarks>
        public override void Destroy()
        {
            // Taken under the same lock as Build and AttachDirectory, so sensor events cannot
            // change childValues while the lists are being cleared.
            lock (rootWindow)
            {
                foreach (EventAssignerControl s in caption)
                {
                    // The handler is removed before PrepareForDestroy, so any last display change
                    // goes unheard and does not bring a removed sensor back into the set.
                    s.DisplayChanged -= AttachDirectory;
                    s.PrepareForDestroy();
                }

                childValues.Clear();
                caption.Clear();
            }

            base.Destroy();
        }

        /// <summary>
        /// Called by sensors' and this object's DisplayChanged event handlers.
        /// </summary>
        /// <remarks>
        /// Maintains the set of sensors that are "on", and updates its CurrentStatus based
        /// on whether that set is empty or not.
        /// </remarks>
        /// <param name="outputID">The sensor or this object.</param>
        /// <param name="firstLog">The sensor or this object's CurrentStatus.</param>
        private void AttachDirectory(object outputID, ValueEventArgs firstLog)
        {
            var status = firstLog as LedValueEventArgs;
            var child = outputID as AssignableControl;
            // Anything other than an LED args, or an LED that is off, counts as off; any other LED
            // state counts as on.
            bool relativeObject = status != null && status.LedStatus != LedStatus.Off;

            if (child != null)
            {
                lock (rootWindow)
                {
                    // Remove followed by Add keeps each sensor in the list at most once, however
                    // many times it reports on.
                    childValues.Remove(child.Id);

                    if (relativeObject)
                    {
                        childValues.Add(child.Id);
                    }

                    // The status is true while at least one sensor is on. With several regulars
                    // this acts as an OR over all of them.
                    CurrentStatus = childValues.Count > 0 ? BoolValueEventArgs.True : BoolValueEventArgs.False;
                }
            }
            else if (outputID is DiskDesignerDatabaseEditor)
            {
                // A test sets the status directly and does not touch childValues, so the next real
                // sensor change replaces the test status.
                CurrentStatus = relativeObject ? BoolValueEventArgs.True : BoolValueEventArgs.False;
            }
        }

        /// <summary>
        /// Along with EventSourceHost.InvokeTest, simulate the source becoming active (<paramref name="on"/> is true) or
        /// inactive (<paramref name="on"/> is false).
        /// </summary>
        /// <remarks>
        /// Sets the current status.
        /// </remarks>
        /// <param name="on"><c>true</c> if source is activating</param>
        public override void InvokeTest(bool on)
        {
            // Passing this as the sender takes the branch in AttachDirectory that skips the sensor
            // set.
            AttachDirectory(this, on ? LedValueEventArgs.On : LedValueEventArgs.Off);
        }

        /// <summary>
        /// Restore the configuration (Function, display name and 'ignore regularity' flag) from the owning Event.
        /// </summary>
        /// <param name="memento">State from event</param>
        /// <param name="owner">Event that is owner (currently unused)</param>
        public override void ConfigureFromMemento(EventModuleHostMemento memento, Event owner)
        {
            DeploymentConverterDatabaseEditor dbEditor = memento as DeploymentConverterDatabaseEditor;
            if (dbEditor != null)
            {
                colorLength = dbEditor.ViewDomain;
                firstUserData = dbEditor.UncheckAddin;
                previousSyncObject = dbEditor.PublishIcon;
                // Settings are only applied by a rebuild; changing the fields without Build would
                // leave the old sensors assigned.
                Build();
            }
        }

        /// <summary>
        /// Restore the configuation (Function, display name and 'ignore regularity' flag) from configuration arguments.
        /// </summary>
        /// <param name="args">Typed configuration data</param>
        /// <param name="owner">Event that is owner (currently unused)</param>
        public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, Event owner)
        {
            FunctionEventSourceSettingsValueEventArgs settingsEventArgs = args as FunctionEventSourceSettingsValueEventArgs;
            if (settingsEventArgs != null)
            {
                colorLength = settingsEventArgs.FunctionId;
                firstUserData = settingsEventArgs.DisplayName;
                previousSyncObject = settingsEventArgs.IgnoreRegular;
                Build();
            }
        }

        /// <summary>
        /// Create an object used for serialization and restoration of state, for program state persistence.
        /// </summary>
        /// <returns>Memento representing current state.</returns>
        public override EventModuleHostMemento CreateMemento()
        {
            return new DeploymentConverterDatabaseEditor(m_eventRoutingId, m_parentRoutingId, colorLength, firstUserData, previousSyncObject);
        }

        /// <summary>
        /// Create object used for communicating state, eg. for preset comms between processes.
        /// </summary>
        /// <returns>Args object representing current Function state</returns>
        public override EventModuleSettingsValueEventArgs CollateEventArgs()
        {
            return new FunctionEventSourceSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, colorLength, firstUserData, previousSyncObject);
        }

        #region DeploymentConverterDatabaseEditor

        /// <summary>
        /// Memento object used for state persistence.
        /// </summary>
        [ProtoContract]
        [SuppressMessage("StyleCop.CSharp.OrderingRules", "SA1202:ElementsMustBeOrderedByAccess",
         Justification = "Element order depends on ProtoContract attribute")]
        public class DeploymentConverterDatabaseEditor : EventSourceHostMemento
        {
            /// <summary>
            /// The Function Name
            /// </summary>
            [ProtoMember(1)]
            private readonly string keywordsCount;
            /// <summary>
            /// The Function Regularity
            /// </summary>
            [ProtoMember(2)]
            private readonly AssignerRegularity nameCache;
            /// <summary>
            /// The Function Regular index
            /// </summary>
            /// <remarks>But not the regular of interest for this object. See <seealso cref="DiskDesignerDatabaseEditor"/>.Function.</remarks>
            [ProtoMember(3)]
            private readonly int currentVariable;
            /// <summary>
            /// The Function Index {source_number}
            /// </summary>
            [ProtoMember(4)]
            private readonly int caption;
            /// <summary>
            /// (Network) Location of the function
            /// </summary>
            /// <remarks>Corresponds to HostType values announced in the AudioDevice and is hence a way of informing the network address target.</remarks>
            [ProtoMember(5)]
            private readonly AssignerFunctionLocation childValues;
            /// <summary>
            /// Display name for button
            /// </summary>
            /// <remarks>Use Function's if we don't have this.</remarks>
            [ProtoMember(6)]
            private readonly string rootWindow;
            /// <summary>
            /// Ignore Function's Regularity in favour of this object's one (only a single bit of which should be set).
            /// </summary>
            [ProtoMember(7)]
            private readonly bool wrapperList;

            /// <summary>
            /// Initializes a new instance of the Memento class.
            /// </summary>
            public DeploymentConverterDatabaseEditor()
            {
            }

            /// <summary>
            /// Initializes a new instance of the FunctionEventSource Memento class.
            /// </summary>
            /// <param name="outputID">Event routing port ID</param>
            /// <param name="firstLog">Event routing parent ID</param>
            /// <param name="timerHandle">Function to wrap in the event source</param>
            /// <param name="namesInstance">Display name for button</param>
            /// <param name="variableHandle">Ignore Function's Regularity in favour of this object's one (only a single bit of which should be set).</param>
            public DeploymentConverterDatabaseEditor(int outputID, int firstLog, NetworkFunctionId timerHandle, string namesInstance, bool variableHandle)
                : base(outputID, firstLog)
            {
                // A null function is stored as a null name and zeros, and ViewDomain reads a null
                // name back as no function.
                keywordsCount = timerHandle == null ? null : timerHandle.Name;
                nameCache = timerHandle == null ? default(AssignerRegularity) : timerHandle.Regularity;
                currentVariable = timerHandle == null ? 0 : timerHandle.Regular;
                caption = timerHandle == null ? 0 : timerHandle.Index;
                childValues = timerHandle == null ? default(AssignerFunctionLocation) : timerHandle.Location;
                rootWindow = namesInstance;
                wrapperList = variableHandle;
            }



            /// <summary>
            /// Gets the Function to wrap in the event source.
            /// </summary>
            public NetworkFunctionId ViewDomain
            {
                get
                {
                    // The name is the only marker of whether a function was stored; a function
                    // with a null name does not survive a round trip.
                    return keywordsCount != null
                               ? new NetworkFunctionId(keywordsCount, nameCache, currentVariable, caption, childValues)
                               : null;
                }
            }

            /// <summary>
            /// Gets the display name for the button
            /// </summary>
            public string UncheckAddin
            {
                get { return rootWindow; }
            }

            /// <summary>
            /// Gets a value indicating whether to ignore the Function's Regularity in favour of this object's one (only a single bit of which should be set).
            /// </summary>
            public bool PublishIcon
            {
                get { return wrapperList; }
            }
        }

        #endregion
    }
}
