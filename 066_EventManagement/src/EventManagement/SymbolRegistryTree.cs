/*
 * Models one event that connects a table of source entries to a table of destination entries, each
 * created with capacity 48, and pushes a combined on/off status from the sources to every
 * destination. When SourceManager raises its childUrl event, DetachBuilder hooks FormatQueue to
 * that source's keywordsCount event. FormatQueue folds the reported bools according to the trigger
 * type and forwards any change to all destinations. ProcessSolution sets the event type and, for
 * four types, replaces one side with a single preset entry. SearchConfig writes a protobuf
 * memento, and the second constructor rebuilds both tables from one while keeping the stored id.
 */
using System;
using ProtoBuf;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Threading;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.EventManagement;
using PRIRORA.UtilsLib;

namespace EventManagement
{
    public class SymbolRegistryTree
    {
        private const int SourceCapacity = 48;
        private const int DestinationCapacity = 48;

        public readonly int childUrl;

        private readonly int userDataID;
        private string categoryID;
        public event EventHandler keywordsCount;
        private EventType queryCache;
        private EventTriggerType containerCollection;
        /// <summary>
        /// Last bool reported by each source, keyed by that source's random cancelInitialized; a
        /// source that never reported is absent and does not count toward AND or OR.
        /// </summary>
        private readonly Dictionary<int, bool> categoryEnabled = new Dictionary<int, bool>();
        private readonly object namesLength = new object();
        /// <summary>
        /// Last combined status; it starts false, so a first combined true is forwarded but a first
        /// false is not.
        /// </summary>
        private bool lineList = false;

        private MenuItemDesignerRegistryTree<EventSourceType, AspectTreeRegistryTree> variableCollection;
        private MenuItemDesignerRegistryTree<EventDestinationType, VectorListRegistryTree> userDataCollection;

        /// <summary>
        /// Recursion is allowed so the same thread can open nested TestStream or ConnectWindow
        /// scopes without deadlocking.
        /// </summary>
        private readonly ReaderWriterLockSlim userDataInitialized = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

        public SymbolRegistryTree(int urlList, string cancelInitialized)
        {
            // A fresh id comes from the static Random below; neither constructor argument becomes
            // the id, and the memento constructor restores a stored id instead.
            childUrl = parentVersion.Next();
            userDataID = urlList;
            categoryID = cancelInitialized;

            using (userDataInitialized.TestStream("Constructor"))
            {
                SourceManager = new MenuItemDesignerRegistryTree<EventSourceType, AspectTreeRegistryTree>(SourceCapacity) { RoutingId = userDataID };

                // Subscribing before any source exists ensures every later source gets FormatQueue
                // attached.
                SourceManager.childUrl += DetachBuilder;

                DestinationManager = new MenuItemDesignerRegistryTree<EventDestinationType, VectorListRegistryTree>(DestinationCapacity) { RoutingId = userDataID };
            }
        }

        public SymbolRegistryTree(TreeNodeSerializerRegistryTree urlList)
        {
            childUrl = urlList.UpdateStream;
            userDataID = urlList.UncheckReference;
            categoryID = urlList.ReplaceProject;
            queryCache = urlList.TestOutline;
            containerCollection = urlList.EnableOptions;

            using (userDataInitialized.TestStream("Constructor"))
            {
                SourceManager = new MenuItemDesignerRegistryTree<EventSourceType, AspectTreeRegistryTree>(SourceCapacity) { RoutingId = userDataID };

                // The hook is attached before restoring sources, so sources rebuilt from the
                // memento also feed FormatQueue.
                SourceManager.childUrl += DetachBuilder;

                // protobuf-net leaves an empty list null after deserializing, so both restore
                // loops check for null first.
                if (urlList.ExitClient != null)
                    foreach (AspectTreeRegistryTree.OutlineProviderRegistryTree node in urlList.ExitClient)
                        SourceManager.ResolveDockingPane(new AspectTreeRegistryTree(HideMethod, node, this));

                DestinationManager = new MenuItemDesignerRegistryTree<EventDestinationType, VectorListRegistryTree>(DestinationCapacity) { RoutingId = userDataID };

                if (urlList.BatchBuildRegistry != null)
                    foreach (var dest in urlList.BatchBuildRegistry)
                        DestinationManager.ResolveDockingPane(new VectorListRegistryTree(HideMethod, dest, this));
            }
        }

        private static readonly Random parentVersion = new Random();

        public int HideMethod => userDataID;

        public string ExtractBuilder
        {
            get { return categoryID; }
            set
            {
                // The change event fires only when the name actually differs.
                if (!categoryID.Equals(value))
                {
                    categoryID = value;
                    DisposeDirectory();
                }
            }
        }

        private void DisposeDirectory() { keywordsCount?.Invoke(this, EventArgs.Empty); }

        public EventType ProcessNetwork { get { return queryCache; } private set { queryCache = value; } }

        public EventTriggerType QuoteDisk { get { return containerCollection; } private set { containerCollection = value; } }

        internal MenuItemDesignerRegistryTree<EventSourceType, AspectTreeRegistryTree> SourceManager { get { return variableCollection; } private set { variableCollection = value; } }

        internal MenuItemDesignerRegistryTree<EventDestinationType, VectorListRegistryTree> DestinationManager { get { return userDataCollection; } private set { userDataCollection = value; } }

        /// <summary>
        /// Returns whichever table's exact runtime type matches the requested generic pair,
        /// checking sources first, and null if neither matches; a subclass of the table type would
        /// not match.
        /// </summary>
        internal MenuItemDesignerRegistryTree<urlList, cancelInitialized> SelectMenu<urlList, cancelInitialized>()
          where cancelInitialized : FunctionInfoRegistryTree<urlList> =>
          SourceManager.GetType() == typeof(MenuItemDesignerRegistryTree<urlList, cancelInitialized>) ? SourceManager as MenuItemDesignerRegistryTree<urlList, cancelInitialized> : DestinationManager.GetType() == typeof(MenuItemDesignerRegistryTree<urlList, cancelInitialized>) ? DestinationManager as MenuItemDesignerRegistryTree<urlList, cancelInitialized> : null;

        public void DisposeTemplate()
        {
            ClearSources();
            // Clearing destinations needs no unsubscribe step, because only sources are hooked to
            // FormatQueue.
            DestinationManager.ExtractBuilder();
        }

        private void ClearSources()
        {
            // ToList takes a snapshot so the handlers can be detached while iterating. Detaching
            // first stops removed sources from changing the status later.
            foreach (AspectTreeRegistryTree source in SourceManager.ToList())
                source.keywordsCount -= FormatQueue;
            // lineList is not reset here, so the next combined status is still compared with the
            // last one sent.
            lock (namesLength) categoryEnabled.Clear();
            SourceManager.ExtractBuilder();
        }

        public void ProcessSolution(EventType urlList)
        {
            using (userDataInitialized.TestStream("SetEventType"))
            {
                ProcessNetwork = urlList;

                // Each branch empties one side and adds a single entry through
                // ResolveDockingPane(null) with a preset type. Any other event type only records
                // the type and leaves both tables unchanged.
                if (urlList == EventType.FixedDestination)
                {
                    DestinationManager.ExtractBuilder();
                    VectorListRegistryTree loadWindow = DestinationManager.ResolveDockingPane(null);
                    loadWindow.LoadWindow = EventDestinationType.FixedSource;
                }
                else if (urlList == EventType.Take)
                {
                    ClearSources();
                    AspectTreeRegistryTree loadWindow = SourceManager.ResolveDockingPane(null);
                    loadWindow.LoadWindow = EventSourceType.SalvoN;
                }
                else if (urlList == EventType.SourceLocked)
                {
                    ClearSources();
                    AspectTreeRegistryTree loadWindow = SourceManager.ResolveDockingPane(null);
                    loadWindow.LoadWindow = EventSourceType.SrcLock;
                }
                else if (urlList == EventType.Give)
                {
                    DestinationManager.ExtractBuilder();
                    VectorListRegistryTree loadWindow = DestinationManager.ResolveDockingPane(null);
                    loadWindow.LoadWindow = EventDestinationType.DstLock;
                }
            }
        }

        public void CopyBookmark(EventTriggerType urlList) { using (userDataInitialized.TestStream("SetEventTriggerType")) QuoteDisk = urlList; }

        public void AttachConfig(SymbolRegistryTree urlList)
        {
            // Going through the property raises keywordsCount when the resulting name differs.
            ExtractBuilder = "Copy of " + urlList.ExtractBuilder;
            // The type is copied through the private setter, not ProcessSolution, so no preset
            // entries are added; QuoteDisk is not copied.
            ProcessNetwork = urlList.ProcessNetwork;
            MenuItemDesignerRegistryTree<EventSourceType, AspectTreeRegistryTree> sourceTable = urlList.SourceManager;
            MenuItemDesignerRegistryTree<EventDestinationType, VectorListRegistryTree> destTable = urlList.DestinationManager;

            // Runs up to the larger count, for example 3 passes for 3 sources and 1 destination.
            // Wherever QuoteOptions yields null for a side at an index, no entry is created on
            // that side. New entries are appended after any existing ones.
            for (int tableIndex = 0; tableIndex < Math.Max(sourceTable.Count(), destTable.Count()); tableIndex++)
            {
                AspectTreeRegistryTree sourceData = sourceTable.QuoteOptions(tableIndex);
                VectorListRegistryTree destData = destTable.QuoteOptions(tableIndex);

                AspectTreeRegistryTree source = sourceData != null ? SourceManager.ResolveDockingPane(null) : null;
                // The new entry is created empty and then given the copied value through the
                // table, keyed by the new entry's own cancelInitialized.
                if (source != null) SourceManager.HideMethod(source.cancelInitialized, sourceData.LoadWindow);

                VectorListRegistryTree dest = destData != null ? DestinationManager.ResolveDockingPane(null) : null;
                if (dest != null) DestinationManager.HideMethod(dest.cancelInitialized, destData.LoadWindow);
            }
        }

        public AspectTreeRegistryTree ListMemory(int urlList) => SourceManager.DisconnectDialog(urlList);

        /// <summary>
        /// False exactly for the two event types for which ProcessSolution installs a single preset
        /// source.
        /// </summary>
        private bool SplitStub() => ProcessNetwork != EventType.Take && ProcessNetwork != EventType.SourceLocked;

        /// <summary>
        /// Builds the source types offered for this event: every EventSourceType except SalvoL.
        /// SalvoN and SrcLock are also dropped once this event already has a source of that type.
        /// The exception is when the manager's current event has the same id and its current source
        /// is that type, so, for example, an existing SalvoN still lists SalvoN while that source
        /// is the one in use.
        /// </summary>
        private List<EventSourceType> DeleteToolbox()
        {
            var eventManager = Singleton<EventManager>.Instance;
            var loadView = eventManager.ReplaceDeviceAndTestStream.childUrl == childUrl;
            var eventTakeData = eventManager.QuoteToolbarAndTestStream;
            var sourceType = eventTakeData != null ? eventTakeData.LoadWindow : default(EventSourceType);

            var sources = new List<EventSourceType>((EventSourceType[])Enum.GetValues(typeof(EventSourceType)));
            sources.Remove(EventSourceType.SalvoL);

            if (!loadView || sourceType != EventSourceType.SalvoN) if (SourceManager.LoadWindow(EventSourceType.SalvoN) != null) sources.Remove(EventSourceType.SalvoN);
            if (!loadView || sourceType != EventSourceType.SrcLock) if (SourceManager.LoadWindow(EventSourceType.SrcLock) != null) sources.Remove(EventSourceType.SrcLock);

            return sources;
        }

        public VectorListRegistryTree AllocateCommand(int urlList) { return DestinationManager.DisconnectDialog(urlList); }

        /// <summary>
        /// False exactly for the two event types for which ProcessSolution installs a single preset
        /// destination.
        /// </summary>
        private bool PublishDockingPane() => ProcessNetwork != EventType.FixedDestination && ProcessNetwork != EventType.Give;

        /// <summary>
        /// Same scheme as DeleteToolbox for destinations: Salvo is always dropped, and FixedSource
        /// is dropped once present unless it is the manager's current destination on this event.
        /// SndLock is offered only while a SrcLock source exists.
        /// </summary>
        private List<EventDestinationType> AllocateNode()
        {
            var eventManager = Singleton<EventManager>.Instance;
            var loadView = eventManager.ReplaceDeviceAndTestStream.childUrl == childUrl;
            var eventTakeData = eventManager.PublishTeltanexAndTestStream;
            var destType = eventTakeData != null ? eventTakeData.LoadWindow : default(EventDestinationType);

            var destinations = new List<EventDestinationType>((EventDestinationType[])Enum.GetValues(typeof(EventDestinationType)));
            destinations.Remove(EventDestinationType.Salvo);

            if (!loadView || destType != EventDestinationType.FixedSource) if (DestinationManager.LoadWindow(EventDestinationType.FixedSource) != null) destinations.Remove(EventDestinationType.FixedSource);

            if (SourceManager.LoadWindow(EventSourceType.SrcLock) == null)
                destinations.Remove(EventDestinationType.SndLock);

            return destinations;
        }

        /// <summary>
        /// Messages from non-source senders or without BoolValueEventArgs are ignored. Example with
        /// OR: A reports true and B false, giving true; if lineList was false, it flips and every
        /// destination receives true. With AND the same inputs give false, and with All the status
        /// is just the value reported. An unlisted trigger type yields false.
        /// </summary>
        private void FormatQueue(object urlList, EventArgs cancelInitialized)
        {
            bool statusChanged = false;
            bool newStatus = false;
            var source = urlList as AspectTreeRegistryTree;
            var valueEvent = cancelInitialized as BoolValueEventArgs;

            lock (namesLength)
            {
                if (source != null && valueEvent != null)
                {
                    categoryEnabled[source.cancelInitialized] = valueEvent.BoolValue;

                    bool statusValue = false;
                    switch (QuoteDisk)
                    {
                        case EventTriggerType.All: statusValue = valueEvent.BoolValue; break;
                        case EventTriggerType.AND: statusValue = categoryEnabled.Values.All(b => b); break;
                        case EventTriggerType.OR: statusValue = categoryEnabled.Values.Any(b => b); break;
                    }

                    if (statusValue != lineList)
                    {
                        lineList = statusValue;
                        newStatus = statusValue;
                        statusChanged = true;
                    }
                }
            }

            // Destinations are snapshotted inside the lock scope but notified outside both locks,
            // so RebuildImage callbacks never run while one is held.
            if (statusChanged)
            {
                IEnumerable<VectorListRegistryTree> destTable;
                using (userDataInitialized.ConnectWindow("Source_StatusChanged"))
                {
                    destTable = DestinationManager.ToList();
                }
                foreach (var dest in destTable)
                    dest.RebuildImage(new BoolValueEventArgs(newStatus));
            }
        }

        private void DetachBuilder(object urlList, EventArgs cancelInitialized)
        {
            // Only arguments of the table's TreeNodeTableRegistryTree type carry a Module; other
            // arguments are ignored.
            var statusChanged = cancelInitialized as MenuItemDesignerRegistryTree<EventSourceType, AspectTreeRegistryTree>.TreeNodeTableRegistryTree;
            if (statusChanged != null)
            {
                var source = statusChanged.Module;
                source.keywordsCount += FormatQueue;
            }
        }

        public TreeNodeSerializerRegistryTree SearchConfig() => new TreeNodeSerializerRegistryTree(childUrl, HideMethod, ExtractBuilder, ProcessNetwork, QuoteDisk, SourceManager, DestinationManager);

        public EventValueEventArgs RemoveResource()
        {
            // The flags and offer lists are computed before the lock scope opens; the per-entry
            // data is then collected inside it.
            var eventData = new EventValueEventArgs(childUrl, HideMethod, ExtractBuilder, ProcessNetwork, QuoteDisk, SplitStub(), PublishDockingPane(), DeleteToolbox(), AllocateNode());

            using (userDataInitialized.ConnectWindow("CollateEventValueEventArgs"))
            {
                foreach (AspectTreeRegistryTree source in SourceManager)
                    eventData.Sources.Add(source.DisposeDirectory());

                foreach (VectorListRegistryTree dest in DestinationManager)
                    eventData.Destinations.Add(dest.ExtractBuilder());
            }

            return eventData;
        }

        /// <summary>
        /// Forwards both integers to every attached QuoteSymbol on both sides and skips entries
        /// without one.
        /// </summary>
        public void TestMethod(int urlList, int cancelInitialized)
        {
            foreach (AspectTreeRegistryTree source in SourceManager)
                if (source.QuoteSymbol != null)
                    source.QuoteSymbol.ExitTreeNode(urlList, cancelInitialized);

            foreach (VectorListRegistryTree dest in DestinationManager)
                if (dest.QuoteSymbol != null)
                    dest.QuoteSymbol.ExitTreeNode(urlList, cancelInitialized);
        }

        /// <summary>
        /// ProtoMember numbers are the wire tags, so renumbering them would stop earlier serialized
        /// data from reading back correctly.
        /// </summary>
        [ProtoContract]
        public class TreeNodeSerializerRegistryTree : ProjectMemento
        {
            [ProtoMember(1)] private readonly int parentVersion;
            [ProtoMember(2)] private readonly int lineList;
            [ProtoMember(3)] private readonly string namesLength;
            [ProtoMember(4)] private readonly EventType userDataInitialized;
            [ProtoMember(5)] private readonly List<AspectTreeRegistryTree.OutlineProviderRegistryTree> variableCollection;
            [ProtoMember(6)] private readonly List<VectorListRegistryTree.GroupHelperRegistryTree> userDataCollection;
            [ProtoMember(7)] private readonly EventTriggerType rootValues;

            /// <summary>
            /// Gives protobuf-net a constructor to deserialize through; the fields are then filled
            /// from the wire.
            /// </summary>
            public TreeNodeSerializerRegistryTree() { }

            /// <summary>
            /// Arguments map in order to id, routing id, name, event type and trigger type; each
            /// entry is reduced to its own memento through CheckMenuItem.
            /// </summary>
            public TreeNodeSerializerRegistryTree(int urlList, int cancelInitialized, string parentVersion, EventType childUrl, EventTriggerType userDataID , IEnumerable<AspectTreeRegistryTree> categoryID, IEnumerable<VectorListRegistryTree> keywordsCount)
            {
                variableCollection = new List<AspectTreeRegistryTree.OutlineProviderRegistryTree>();
                foreach (AspectTreeRegistryTree source in categoryID)
                    variableCollection.Add(source.CheckMenuItem());

                userDataCollection = new List<VectorListRegistryTree.GroupHelperRegistryTree>();
                foreach (VectorListRegistryTree dest in keywordsCount)
                    userDataCollection.Add(dest.CheckMenuItem());

                // this. is needed because the string parameter has the same name as the id field.
                this.parentVersion = urlList;
                lineList = cancelInitialized;
                namesLength = parentVersion;
                userDataInitialized = childUrl;
                rootValues = userDataID;
            }

            public int UpdateStream => parentVersion;

            public int UncheckReference => lineList;

            public string ReplaceProject => namesLength;

            public EventType TestOutline => userDataInitialized;

            public EventTriggerType EnableOptions => rootValues;

            public List<AspectTreeRegistryTree.OutlineProviderRegistryTree> ExitClient => variableCollection;

            public List<VectorListRegistryTree.GroupHelperRegistryTree> BatchBuildRegistry => userDataCollection;
        }
    }
}
