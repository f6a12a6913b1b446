using System;
using System.Collections.Generic;
using System.Diagnostics;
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
    /// Collection of standard destination hosts.
    /// </summary>
    internal class FileResolverSymbolSite : EventDestinationHost
    {
        #region MEMBER VARS
        /// <summary>
        /// Used as the prefix of each assigner's control name in Update, where the const string is
        /// concatenated with the regular number; for regular 3 the name is
        /// "FunctionEventDestinationHost3". Inside the constructor the int parameter of the same
        /// name hides this constant.
        /// </summary>
        private const string activeSession = "FunctionEventDestinationHost";

        /// <summary>
        /// The last key used by the Fire() method to Assigner a funtion Id. We store this so that if
        /// our assignments are regular, our Fire method can trigger a level
        /// change at all regulars associated with the function Id.
        /// </summary>
        protected NetworkFunctionId lastUrl;

        /// <summary>
        /// Caption
        /// </summary>
        protected string valuesID;

        /// <summary>
        /// The option.
        /// </summary>
        protected FunctionDestinationOption propStoreList;

        /// <summary>
        /// Flag indicating whether regulars are ignored when using the Function_Id (true) or not (false).
        /// </summary>
        protected bool nameCount;

        /// <summary>
        /// Holds one assigner per function id that Update assigned; Fire walks all of them.
        /// Dictionary.Add throws on a duplicate key, so the dictionary must be emptied before it is
        /// refilled, and each regular in the loop must give a distinct id.
        /// </summary>
        protected Dictionary<NetworkFunctionId, EventAssignerControl> valuesPosition = new Dictionary<NetworkFunctionId, EventAssignerControl>();
        #endregion

        #region CTOR
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="id">The id</param>
        /// <param name="parentRoutingId">Routing id of the parent.</param>
        public FileResolverSymbolSite(int activeSession, int parentLock, SeverityTraceSource optionsCache)
            : base(activeSession, parentLock, optionsCache)
        {
            // Default is to follow the trigger: on while it is true, off while it is false. Saved
            // settings or event args can replace it.
            propStoreList = FunctionDestinationOption.PRESS_AND_HOLD;
        }
        #endregion

        #region PROTECTED
        /// <summary>
        /// Debug name to be used in messages
        /// </summary>
        protected override string DebugTracableTypeName => activeSession;

        /// <summary>
        /// Prepare
        /// </summary>
        protected override void Update()
        {
            // Releases the previous assigners and empties the dictionary before base.Update, so a
            // repeated Update doesn't hit a duplicate key in Add or leave assigners from an older
            // function id still bound.
            Destroy();
            base.Update();
            // With no function id, NONE regularity or None location, nothing is assigned and the
            // dictionary stays empty, so Fire sends nothing.
            if (lastUrl != null && lastUrl.Regularity != AssignerRegularity.NONE && lastUrl.Location != AssignerFunctionLocation.None)
            {
                // Only read when regulars are not ignored; then the single regular stored in the
                // function id is the only one used.
                int functionRegular = lastUrl.Regular;
                IEnumerable<int> regulars;
                // When nameCount is false, one assigner is bound to the stored id as is. When it
                // is true, every regular of the regularity gets its own id that differs only in
                // the regular number.
                if (!nameCount)
                {
                    var courseInfo = new List<Int32> { functionRegular };
                    regulars = courseInfo;
                }
                else
                {
                    // One assigner is created for each value returned here, so the list size sets
                    // how many controls Fire drives.
                    regulars = lastUrl.Regularity.AllRegulars();
                }

                // We'll create an assigner *per regular* and assign it all in one
                // operation
                foreach (int handler in regulars)
                {
                    // if we're monitoring all regulars we'll assign them to function Id with handler that changes per
                    // handler; if we're regarding them we'll just join them an
                    // assigner of the original function Id.
                    var line = nameCount
                        ? new NetworkFunctionId(lastUrl.Name, lastUrl.Regularity, handler, lastUrl.Index, lastUrl.Location)
                        : lastUrl;

                    // we need to tie an assigner to this, since assignments are done through assigners
                    var eventConfigOptions = new EventAssignerControl(new ControlId(activeSession + handler, AssignerRegularity.ALL_REGULARS, m_eventRoutingId, m_parentRoutingId));

                    // Assigner the assigner
                    Assigner.TheAssigner.AssignById(eventConfigOptions, line, lastUrl.Location);

                    // and add it to our regular array
                    valuesPosition.Add(line, eventConfigOptions);
                }
            }
        }

        /// <summary>
        /// Destroy
        /// </summary>
        public override void Destroy()
        {
            // release our assigners
            foreach (var optionsHost in valuesPosition.Values)
            {
                optionsHost.PrepareForDestroy();
            }

            // and empty our dictionary collection
            valuesPosition.Clear();

            // Destroy everything else
            base.Destroy();
        }

        /// <summary>
        /// Fires, based on the config options, when triggered
        /// </summary>
        /// <param name="forceStatusArgs">If passed in, forces the status of the destination host
        /// to whatever this is instead of its CurrentStatus</param>
        protected override void Fire(EventArgs forceStatusArgs = null)
        {
            // A status that is not a BoolValueEventArgs is ignored. A passed-in status takes
            // precedence over CurrentStatus.
            if ((forceStatusArgs ?? CurrentStatus) is BoolValueEventArgs boolArgs)
            {
                var currentValue = boolArgs.BoolValue;
                // NONE, or any option not listed, leaves the function untouched.
                switch (propStoreList)
                {
                    // Follows the trigger both ways: true sends On and false sends Off to every
                    // assigner.
                    case FunctionDestinationOption.PRESS_AND_HOLD:
                        ViewAssembly(currentValue);
                        break;
                    // Same as press and hold with the trigger inverted: true sends Off and false
                    // sends On.
                    case FunctionDestinationOption.INVERTED_PRESS_AND_HOLD:
                        ViewAssembly(!currentValue);
                        break;
                    case FunctionDestinationOption.FIRE_ONLY:
                        // Acts only when the trigger becomes true: each assigner gets a full
                        // PrePress, Press, Release sequence, and a false trigger sends nothing.
                        if (currentValue)
                        {
                            GenerateAssistant();
                        }
                        break;
                    // Only a true trigger acts here; it sends On, and a false trigger does
                    // nothing.
                    case FunctionDestinationOption.PRESS_ONLY:
                        if (currentValue)
                        {
                            PrintEditor();
                        }
                        break;
                    // This option also acts only on a true trigger, and then sends Off.
                    case FunctionDestinationOption.RELEASE_ONLY:
                        if (currentValue)
                        {
                            ViewConfig();
                        }
                        break;
                }
            }
        }
        #endregion

        #region PUBLIC
        public override void ConfigureFromMemento(EventModuleHostMemento memento, Event owner)
        {
            // A memento of any other type is ignored and leaves the current settings as they were.
            if (memento is PathFactorySymbolSite valuesMemento)
            {
                lastUrl = valuesMemento.FormatGroup;
                valuesID = valuesMemento.BatchBuildRegistry;
                propStoreList = valuesMemento.DisableServer;
                nameCount = valuesMemento.RebuildStream;
                // Rebuilds the assigners for the restored function id, subject to whatever
                // UpdateIfAllowed permits.
                UpdateIfAllowed();
            }
        }

        /// <summary>
        /// Configures this Event destination host from the provided GalUserEventArgs
        /// </summary>
        /// <param name="args">The Event args to configure from</param>
        public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, Event owner)
        {
            // The base settings are applied first, so the function settings and the rebuild below
            // see the updated base state.
            base.ConfigureFromEventArgs(args, owner);
            if (args is FunctionEventDestinationSettingsValueEventArgs funcArgs)
            {
                lastUrl = funcArgs.FunctionId;
                valuesID = funcArgs.DisplayName;
                propStoreList = funcArgs.Option;
                nameCount = funcArgs.IgnoreRegular;
                // Like a memento restore, this rebinds the assigners to the new function id.
                UpdateIfAllowed();
            }
        }

        /// <summary>
        /// Creates a memento of this EventDestinationHost from which it can be
        /// fully recreated later, using ConfigureFromMemento()
        /// </summary>
        /// <returns>The created memento</returns>
        public override EventModuleHostMemento CreateMemento()
        {
            // serialize it
            return new PathFactorySymbolSite(m_eventRoutingId, m_parentRoutingId, lastUrl, valuesID, propStoreList, nameCount);
        }

        /// <summary>
        /// Creates a GalUserEventArgs from this Event destination host from which it can be
        /// fully recreated later, using ConfigureFromEventArgs().
        /// </summary>
        /// <returns>The created GalUserEventArgs</returns>
        public override EventModuleSettingsValueEventArgs CollateEventArgs()
        {
            // The argument order matches what ConfigureFromEventArgs reads back: function id,
            // display name, option, then the ignore-regular flag.
            return new FunctionEventDestinationSettingsValueEventArgs(
                m_eventRoutingId,
                m_parentRoutingId,
                IsEnabled,
                CurrentStatusBool,
                lastUrl,
                valuesID,
                propStoreList,
                nameCount);
        }

        /// <summary>
        /// Sends the three switch steps to one assigner before moving to the next, so each function
        /// gets its full press and release in turn.
        /// </summary>
        private void GenerateAssistant()
        {
            foreach (var objectFlags in valuesPosition)
            {
                objectFlags.Value.Send(SwitchValueEventArgs.PrePress);
                objectFlags.Value.Send(SwitchValueEventArgs.Press);
                objectFlags.Value.Send(SwitchValueEventArgs.Release);
            }
        }

        private void PrintEditor()
        {
            foreach (var objectFlags in valuesPosition)
            {
                objectFlags.Value.Send(SwitchValueEventArgs.On);
            }
        }

        private void ViewConfig()
        {
            foreach (var objectFlags in valuesPosition)
            {
                objectFlags.Value.Send(SwitchValueEventArgs.Off);
            }
        }

        /// <summary>
        /// true sends On and false sends Off to every assigned function.
        /// </summary>
        private void ViewAssembly(bool isCurrent)
        {
            if (isCurrent)
            {
                PrintEditor();
            }
            else
            {
                ViewConfig();
            }
        }

        /// <summary>
        /// Updates the data of this IStorableWithVersion based on the previous version provided.
        /// This is called prior to a version update, if the data version has changed.
        /// </summary>
        /// <param name="oldMajorVersion"></param>
        /// <param name="oldMinorVersion"></param>
        public override void UpdateData(int oldMajorVersion, int oldMinorVersion)
        {
            // The version must be at most 1.1: 1.1 and 0.5 qualify, while 1.2 and 2.0 do not.
            if (oldMajorVersion < 1 || (oldMajorVersion == 1 && oldMinorVersion <= 1))
            {
                // Older data without a set option is moved to FunctionDestinationOption.FIRE_ONLY
                if (propStoreList == FunctionDestinationOption.NONE)
                {
                    // Only an unset option is changed; data that already names an option keeps it.
                    propStoreList = FunctionDestinationOption.FIRE_ONLY;
                }
            }
        }
        #endregion

        /// <summary>
        /// Settings for the Function Event Destination host.
        /// </summary>
        [ProtoContract]
        public class PathFactorySymbolSite : EventDestinationHostMemento
        {
            /// <summary>
            /// The function id name
            /// </summary>
            [ProtoMember(1)]
            private readonly string urlMap;

            /// <summary>
            /// The function id assigner regular
            /// </summary>
            [ProtoMember(2)]
            private readonly AssignerRegularity lineCache;

            /// <summary>
            /// The function id assigner regular handler
            /// </summary>
            [ProtoMember(3)]
            private readonly int reasonSet;

            /// <summary>
            /// The function id index
            /// </summary>
            [ProtoMember(4)]
            private readonly int childHandler;

            /// <summary>
            /// The locaiton
            /// </summary>
            [ProtoMember(5)]
            private readonly AssignerFunctionLocation childAddress;

            /// <summary>
            /// Caption
            /// </summary>
            [ProtoMember(6)]
            private readonly string lastCaption;

            /// <summary>
            /// The option.
            /// </summary>
            [ProtoMember(7)]
            private readonly FunctionDestinationOption cancelInitialized;

            /// <summary>
            /// Flag indicating whether Regulars are ignored when using the function Id (true) or not.
            /// </summary>
            [ProtoMember(8)]
            private readonly bool syncObjectCache;

            /// <summary>
            /// Default
            /// </summary>
            public PathFactorySymbolSite()
            {
            }

            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="id">The id</param>
            /// <param name="parentRoutingId">Routing id of the parent.</param>
            /// <param name="functionId">The function id</param>
            /// <param name="caption">Caption.</param>
            /// <param name="option">The option.</param>
            /// <param name="firstRegular">Flag indicating whether Regulars are ignored when using the function Id (true) or not.</param>
            public PathFactorySymbolSite(int activeSession, int parentLock, NetworkFunctionId optionsCache, string managerCollection, FunctionDestinationOption valuesPosition, bool firstPath)
                : base(activeSession, parentLock)
            {
                // The function id is stored as separate fields. A null id is stored as a null name
                // with default fields, and FormatGroup turns a null name back into a null id, so a
                // missing id survives the round trip. The ProtoMember numbers are the wire tags of
                // saved data and must stay fixed.
                urlMap = optionsCache?.Name;
                lineCache = optionsCache?.Regularity ?? AssignerRegularity.NONE;
                reasonSet = optionsCache?.Regular ?? 0;
                childHandler = optionsCache?.Index ?? 0;
                childAddress = optionsCache?.Location ?? AssignerFunctionLocation.None;
                // The caption is stored as given, including null.
                lastCaption = managerCollection;
                cancelInitialized = valuesPosition;
                syncObjectCache = firstPath;
            }

            /// <summary>
            /// Gets the function Id.
            /// </summary>
            public NetworkFunctionId FormatGroup => urlMap == null ? null : new NetworkFunctionId(urlMap, lineCache, reasonSet, childHandler, childAddress);

            /// <summary>
            /// Gets The caption.
            /// </summary>
            public string BatchBuildRegistry => lastCaption;

            /// <summary>
            /// Gets The option.
            /// </summary>
            public FunctionDestinationOption DisableServer => cancelInitialized;

            /// <summary>
            /// Gets Whether Regulars are ignored when using the function Id (true) or not.
            /// </summary>
            public bool RebuildStream => syncObjectCache;
        }
    }
}
