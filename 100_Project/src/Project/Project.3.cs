/*
 * Provides a console-driven test project item that owns numbered child items, plus supporting
 * types for events, component ordering, callbacks, disk monitoring, collector latency and archive
 * notes. XmlFileSetRegistryTree keeps a locked dictionary of ControlScopeRegistryTree children
 * keyed by index, tells the project client about each add and remove, and saves or reloads only
 * the list of indexes. Each child keeps one string and its own unsaved flag.
 * DeviceStackRegistryTree reacts to disk events for the drive holding the current show, and
 * XmlFileTypeRegistryTree saves the latency mode and later restores it.
 */
using PRIRORA.CmdInterp;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkConnectionManagerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.FileSystem;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;

namespace Project
{
    /// <summary>
    /// Test project item whose state is the set of child indexes; every entry in indexItems is a
    /// ControlScopeRegistryTree, because the add method is the only code that fills the dictionary.
    /// </summary>
    public class XmlFileSetRegistryTree : IProjectItem
    {
        /// <summary>
        /// Guards indexItems in every method that reads or changes it; Load and Clear call the add
        /// and remove methods while already holding it, which works because C# lock is re-entrant
        /// on the same thread.
        /// </summary>
        private object itemsLock = new object();
        /// <summary>
        /// Child items keyed by their index; a key appears at most once because adding a duplicate
        /// throws.
        /// </summary>
        private readonly Dictionary<int, IProjectItem> indexItems = new Dictionary<int, IProjectItem>();
        /// <summary>
        /// Set by every add or remove and reset only by ClearUnsavedDataFlag; Save copies it into
        /// the memento.
        /// </summary>
        private bool unsavedData = false;
        /// <summary>
        /// Registers four console commands: REM removes an index, ADD adds one, Set writes a value
        /// to every child, SHOW prints the status of all items; each handler is passed together
        /// with its argument description.
        /// </summary>
        public XmlFileSetRegistryTree()
        {
            SymbolScope setConsoleCommands = Singleton<DriveSerializer>.Instance.NavigateReferenceAndTestStream("Projects", "Projects system");
            setConsoleCommands.HideMethod(new TeltanexScope("REM", "Remove test index item", RemoveItemCommand, new ComponentCollection("item index", "item index")));
            setConsoleCommands.HideMethod(new TeltanexScope("ADD", "Add test index item", AddItemCommand, new ComponentCollection("item index", "item index")));
            setConsoleCommands.HideMethod(new TeltanexScope("Set", "Set data on indexed items", SetItemsCommand, new ComponentCollection("item value", "item value")));
            setConsoleCommands.HideMethod(new TeltanexScope("SHOW", "Show items", ShowItems));
        }

        /// <summary>
        /// Asks the project client for the status of all project items, passing false, and prints
        /// each one on its own line.
        /// </summary>
        private void ShowItems()
        {
            IEnumerable<ItemStatusData> listprojects = ((IProjectClient)Singleton<NodeRegistryTree>.Instance.Client).GetAllProjectItemsStatus(false);
            foreach (ItemStatusData item in listprojects)
            {
                Console.WriteLine("{0}", item);
            }
        }

        /// <summary>
        /// Reads the integer argument, which stays 0 if DisconnectDialog does not set it, and adds
        /// that index; an index already present throws InvalidOperationException.
        /// </summary>
        private void AddItemCommand(IconDesigner arguments)
        {
            int index = 0;
            arguments.DisconnectDialog("item index", out index);
            NavigateDirectoryAndTestStream(index);
        }

        /// <summary>
        /// Reads the integer argument and removes that index; an index not present throws
        /// InvalidOperationException.
        /// </summary>
        private void RemoveItemCommand(IconDesigner arguments)
        {
            int index = 0;
            arguments.DisconnectDialog("item index", out index);
            AddIconAndTestStream(index);
        }

        /// <summary>
        /// Reads the string argument and writes it into every current child, marking each child as
        /// unsaved; the parent's own flag is not changed.
        /// </summary>
        private void SetItemsCommand(IconDesigner arguments)
        {
            String value = "";
            arguments.QuoteOptions("item value", out value);
            lock (itemsLock)
            {
                // The cast is non-null for every entry because only ControlScopeRegistryTree
                // instances are ever added.
                foreach (KeyValuePair<int, IProjectItem> item in indexItems)
                {
                    (item.Value as ControlScopeRegistryTree).HideActionAndTestStream(value);
                }
            }
        }

        /// <summary>
        /// Adds one child under the lock; the duplicate check comes first so the dictionary and the
        /// client request stay one to one.
        /// </summary>
        public void NavigateDirectoryAndTestStream(int index)
        {
            lock (itemsLock)
            {
                if (indexItems.ContainsKey(index))
                {
                    throw new InvalidOperationException("Cannot add duplicate item");
                }
                ControlScopeRegistryTree newItem = new ControlScopeRegistryTree(index);
                // The child is stored and the flag set before the client is asked to add it, so
                // the client sees an item already held here.
                indexItems.Add(index, newItem);
                unsavedData = true;
                Singleton<NodeRegistryTree>.Instance.Client.RequestAddIndexedProjectItem(newItem);
            }
        }

        /// <summary>
        /// Removes one child under the lock; the client is asked to remove the item before it
        /// leaves the dictionary, so the item is still held here while the request runs.
        /// </summary>
        public void AddIconAndTestStream(int index)
        {
            lock (itemsLock)
            {
                if (!indexItems.ContainsKey(index))
                {
                    throw new InvalidOperationException("Cannot remove non-existent item");
                }
                IProjectItem testItem = indexItems[index];
                Singleton<NodeRegistryTree>.Instance.Client.RequestRemoveIndexedProjectItem(testItem);
                indexItems.Remove(index);
                unsavedData = true;
            }
        }

        public string Name()
        {
            return "Test#";
        }

        public string FileName()
        {
            return "Test#";
        }

        public int DataMajorVersion()
        {
            return 1;
        }

        public int DataMinorVersion()
        {
            return 0;
        }

        public bool UnsavedData()
        {
            return unsavedData;
        }

        /// <summary>
        /// Resets only this item's flag; children keep their own unsaved flags.
        /// </summary>
        public void ClearUnsavedDataFlag()
        {
            unsavedData = false;
            Console.WriteLine("TestProjectItem.ClearUnsavedDataFlag called...");
        }

        /// <summary>
        /// Snapshots the child indexes into a serializable memento under the lock; the list follows
        /// dictionary enumeration order, which is not sorted.
        /// </summary>
        public void Save(out ProjectItemMemento itemMemento)
        {
            lock (itemsLock)
            {
                Console.WriteLine("TestProjectItem.Save called with {0} items in list", indexItems.Count);
                TestItemDataMemento data = new TestItemDataMemento();
                data.IndexItems = indexItems.Keys.ToList();
                IProjectItem sender = this;
                // The memento carries the name, file name, data version 1.0 and the current
                // unsaved flag, read through the interface.
                itemMemento = new ProjectItemMemento(data, sender.Name(), sender.FileName(), sender.DataMajorVersion(), sender.DataMinorVersion(), sender.UnsavedData());
            }
        }

        /// <summary>
        /// Rebuilds children from the saved index list; existing children are not cleared first, so
        /// an index already present, or one listed twice, throws InvalidOperationException partway
        /// through.
        /// </summary>
        public void Load(ProjectItemMemento itemMemento)
        {
            Console.WriteLine("Load called...");
            // A null memento is only reported and ignored, while a memento with null or
            // wrong-typed contents throws.
            if (itemMemento == null)
            {
                Console.WriteLine("TestItemDataMemento.Load(): Warning, null data.");
                return;
            }
            lock (itemsLock)
            {
                if (itemMemento.Memento == null)
                {
                    throw new NullReferenceException("Memento is null.");
                }
                TestItemDataMemento data = itemMemento.Memento as TestItemDataMemento;
                if (data == null)
                {
                    throw new InvalidCastException(
                        string.Format("Memento is of type {0}, but expected {1}.", itemMemento.Memento.GetType(), typeof(TestItemDataMemento)));
                }
                foreach (int index in data.IndexItems)
                {
                    Console.WriteLine("TestProjectItem.Load got TestProjectIndexItem {0}", index);
                    // Each restored index goes through the normal add path, so the client is asked
                    // to add it and the item is marked as unsaved again.
                    NavigateDirectoryAndTestStream(index);
                }
            }
        }

        public void WaitForLoadCompletion()
        {
        }

        /// <summary>
        /// Removes every child through the normal remove path, so the client is told about each
        /// one; with no children the unsaved flag is left as it was.
        /// </summary>
        public void Clear()
        {
            lock (itemsLock)
            {
                // The keys are copied first because removing entries while enumerating the
                // dictionary itself would throw.
                List<int> indexes = indexItems.Keys.ToList();
                Console.WriteLine("TestProjectItem.Clear called...");
                foreach (int index in indexes)
                {
                    AddIconAndTestStream(index);
                }
                indexItems.Clear();
            }
        }

        void IProjectItem.SafeShutdown()
        {
        }

        /// <summary>
        /// Accepts any major version up to this item's own, so 0 and 1 pass and 2 fails; the minor
        /// version is not checked.
        /// </summary>
        public bool CheckValidDataVersion(int dataMajorVer)
        {
            return dataMajorVer <= ((IProjectItem)this).DataMajorVersion();
        }

        /// <summary>
        /// Serializable memento whose only data member is the list of child indexes.
        /// </summary>
        [DataContract]
        private class TestItemDataMemento : ProjectMemento
        {
            private List<int> indexItems;
            public TestItemDataMemento()
            {
            }

            [DataMember]
            public List<int> IndexItems
            {
                get { return indexItems; }
                set { indexItems = value; }
            }
        }
    }

    /// <summary>
    /// Child item holding a single string; its name and file name both derive from its index, so
    /// index 3 gives "Test#3".
    /// </summary>
    class ControlScopeRegistryTree : IProjectItem
    {
        private bool unsavedData = false;
        private string testString = null;
        private readonly int index;
        public ControlScopeRegistryTree(int index)
        {
            Console.WriteLine("TestProjectIndexItem ctor called ({0})", index);
            this.index = index;
        }
        /// <summary>
        /// Stores the value, including null, and marks the item as unsaved.
        /// </summary>
        public void HideActionAndTestStream(string value)
        {
            testString = value;
            unsavedData = true;
        }
        public string ListPartitionAndTestStream()
        {
            return testString;
        }
        public string Name()
        {
            return "Test#" + index;
        }
        public string FileName()
        {
            return Name();
        }
        public int DataMajorVersion()
        {
            return 1;
        }
        public int DataMinorVersion()
        {
            return 0;
        }
        /// <summary>
        /// Logs the item name and flag on each call before returning the flag.
        /// </summary>
        public bool UnsavedData()
        {
            Console.WriteLine("TestProjectIndexItem.UnsavedData called for {0}, returning {1}", this.Name(), unsavedData);
            return unsavedData;
        }
        public void ClearUnsavedDataFlag()
        {
            unsavedData = false;
        }
        /// <summary>
        /// Saves the current string, possibly null, with version 1.0 and the current unsaved flag.
        /// </summary>
        public void Save(out ProjectItemMemento itemMemento)
        {
            Console.WriteLine("TestProjectIndexItem.Save called for item index {0}", this.Name());
            TestIndexItemDataMemento data = new TestIndexItemDataMemento();
            data.TestString = testString;
            IProjectItem sender = this;
            itemMemento = new ProjectItemMemento(data, sender.Name(), sender.FileName(), sender.DataMajorVersion(), sender.DataMinorVersion(), sender.UnsavedData());
        }
        /// <summary>
        /// Restores the string from a memento of the matching type; a null memento is only
        /// reported, a null or wrong-typed inner memento throws, and the unsaved flag is not
        /// touched.
        /// </summary>
        public void Load(ProjectItemMemento itemMemento)
        {
            Console.WriteLine("TestProjectIndexItem.Load called for item index {0}", this.Name());
            if (itemMemento == null)
            {
                Console.WriteLine("TestIndexItemDataMemento.Load(): Warning, null data.");
                return;
            }
            if (itemMemento.Memento == null)
            {
                throw new NullReferenceException("Memento is null.");
            }
            TestIndexItemDataMemento data = itemMemento.Memento as TestIndexItemDataMemento;
            if (data == null)
            {
                throw new InvalidCastException(
                    string.Format("Memento is of type {0}, but expected {1}.", itemMemento.Memento.GetType(), typeof(TestIndexItemDataMemento)));
            }
            testString = data.TestString;
            Console.WriteLine("TestProjectIndexItem: got loaded value {0} for {1}", testString, this.Name());
        }
        public void WaitForLoadCompletion()
        {
        }
        /// <summary>
        /// Sets the string to empty rather than null and marks the item as unsaved, so the cleared
        /// state is saved as an empty string.
        /// </summary>
        public void Clear()
        {
            testString = "";
            unsavedData = true;
        }
        void IProjectItem.SafeShutdown()
        {
        }
        /// <summary>
        /// Same rule as the parent: major versions up to 1 are accepted.
        /// </summary>
        bool IProjectItem.CheckValidDataVersion(int dataMajorVer)
        {
            return dataMajorVer <= ((IProjectItem)this).DataMajorVersion();
        }
        [DataContract]
        private class TestIndexItemDataMemento : ProjectMemento
        {
            private string testString = null;
            public TestIndexItemDataMemento()
            { }

            [DataMember]
            public string TestString
            {
                get { return testString; }
                set { testString = value; }
            }
        }
    }

    /// <summary>
    /// Event arguments pairing a source element with an event type; both are set only in the
    /// constructor.
    /// </summary>
    public class NetworkFactoryRegistryTree : EventArgs
    {
        private MenuItemQueueRegistryTree sourceElement;
        private MenuListRegistryTree eventType;
        public NetworkFactoryRegistryTree(MenuItemQueueRegistryTree sourceElement, MenuListRegistryTree
            eventType)
        {
            SourceElement = sourceElement;
            EventType = eventType;
        }
        public MenuItemQueueRegistryTree SourceElement
        {
            get { return sourceElement; }
            private set { sourceElement = value; }
        }
        public MenuListRegistryTree EventType
        {
            get { return eventType; }
            private set { eventType = value; }
        }
        /// <summary>
        /// Formats as "EventType:SourceElement".
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}:{1}", EventType, SourceElement);
        }
    }

    /// <summary>
    /// Event arguments that always use MenuListRegistryTree.childUrl as the event type and add a
    /// user message and an exception trace.
    /// </summary>
    public class DeviceFactoryRegistryTree : NetworkFactoryRegistryTree
    {
        private string userErrorMessage;
        private string exceptionTrace;
        public DeviceFactoryRegistryTree(MenuItemQueueRegistryTree sourceElement, string userErrorMessage, string exceptionTrace)
            : base(sourceElement, MenuListRegistryTree.childUrl)
        {
            UserErrorMessage = userErrorMessage;
            ExceptionTrace = exceptionTrace;
        }
        public string UserErrorMessage
        {
            get { return userErrorMessage; }
            private set { userErrorMessage = value; }
        }
        public string ExceptionTrace
        {
            get { return exceptionTrace; }
            private set { exceptionTrace = value; }
        }
        /// <summary>
        /// Appends the message and trace after the base text, so the result has four
        /// colon-separated parts; a null string adds nothing between its colons.
        /// </summary>
        public override string ToString()
        {
            return base.ToString() + ":" + UserErrorMessage + ":" + ExceptionTrace;
        }
    }

    /// <summary>
    /// Component set that passes ComponentType.MASTER to its base constructor.
    /// </summary>
    public class PluginSetRegistryTree : ServerSiteRegistryTree
    {
        public PluginSetRegistryTree()
            : base(ComponentType.MASTER)
        {
        }

        /// <summary>
        /// Builds a new list of seven stream names on every read, so callers that change the
        /// returned list do not affect later reads.
        /// </summary>
        public override List<string> TestStream
        {
            get
            {
                List<string> retVal = new List<string>();
                retVal.Add("Misc");
                retVal.Add("Layers");
                retVal.Add("MasterSelectedPath");
                retVal.Add("MasterFaderPath");
                retVal.Add("FocusFaderPath");
                retVal.Add("MonitorMode");
                retVal.Add("FocusLockMode");
                return retVal;
            }
        }

        /// <summary>
        /// Ignores the token and creates a ComponentStreamRegistryTree for the given stream set and
        /// the local audio server type.
        /// </summary>
        public override FormTokenRegistryTree DetachBookmark(DockingPaneTokenRegistryTree token, StreamSetRegistryTree streamSet)
        {
            return new ComponentStreamRegistryTree(streamSet, ConnectionUtilities.MyAudioServerType());
        }

        public override void JoinAspect(StreamSetRegistryTree streamSet)
        {
        }
    }

    /// <summary>
    /// List extensions that move one component type to the front while keeping the order within
    /// each group.
    /// </summary>
    public static class BitmapStackRegistryTree
    {
        /// <summary>
        /// Returns a new list with SURFACE items first, then all others, each group in its original
        /// order; for [A master, B surface, C surface] the result is [B, C, A]. The input list is
        /// not changed.
        /// </summary>
        public static List<DeviceEventArgsRegistryTree> UnregisterEditor(this List<DeviceEventArgsRegistryTree> items)
        {
            var retVal = new List<DeviceEventArgsRegistryTree>();
            retVal.AddRange(items.Where(n => n.Details.Type == ComponentType.SURFACE));
            retVal.AddRange(items.Where(n => n.Details.Type != ComponentType.SURFACE));
            return retVal;
        }

        /// <summary>
        /// Same stable partition as above but puts MASTER items first; every item's Details must be
        /// non-null because both filters read Details.Type.
        /// </summary>
        public static List<DeviceEventArgsRegistryTree> InsertPane(this List<DeviceEventArgsRegistryTree> items)
        {
            List<DeviceEventArgsRegistryTree> retVal = new List<DeviceEventArgsRegistryTree>();
            retVal.AddRange(items.Where(n => n.Details.Type == ComponentType.MASTER));
            retVal.AddRange(items.Where(n => n.Details.Type != ComponentType.MASTER));
            return retVal;
        }
    }

    public class ProjectDictionaryRegistryTree : ResourceServiceRegistryTree
    {
        readonly DeviceEventArgsRegistryTree sourceDevice;
        readonly DeviceEventArgsRegistryTree targetDevice;
        /// <summary>
        /// Builds the three work elements for this job: the main element is given the job id,
        /// description and both devices, error recovery is given the target proxies, and the cancel
        /// element is given only the job id and a description.
        /// </summary>
        private void CreateWorkElements()
        {
            MainWorkElement = new SelectionStackRegistryTree(JobId, Description, sourceDevice, targetDevice);
            ErrorRecoveryWorkElement
                = new ImageQueueRegistryTree(JobId, "Clear after copy error", TargetProxies);
            CancelRecoveryWorkElement = new FormContextRegistryTree(JobId, "Dummy cancel work");
        }
    }

    /// <summary>
    /// Registry of callbacks grouped by operation type, guarded by syncRoot for both registration
    /// and lookup.
    /// </summary>
    public class ActivatorTypeRegistryTree
    {
        private readonly object syncRoot = new object();
        private readonly Dictionary<CallbackOpType, List<SelectionContextRegistryTree>> callbacks
            = new Dictionary<CallbackOpType, List<SelectionContextRegistryTree>>();
        /// <summary>
        /// Creates an empty list for every defined CallbackOpType, so lookups by any defined value
        /// always find a list.
        /// </summary>
        public ActivatorTypeRegistryTree()
        {
            foreach (var value in Enum.GetValues(typeof(CallbackOpType)))
            {
                callbacks.Add((CallbackOpType)value, new List<SelectionContextRegistryTree>());
            }
        }
        /// <summary>
        /// Registers a callback once per operation type; a callback already in the list, by Equals,
        /// is not added again, and a value outside the enum is silently ignored.
        /// </summary>
        public void DetachBookmark(CallbackOpType opType, SelectionContextRegistryTree callback)
        {
            lock (this.syncRoot)
            {
                List<SelectionContextRegistryTree> list;
                if (this.callbacks.TryGetValue(opType, out list))
                {
                    if (!list.Contains(callback))
                    {
                        list.Add(callback);
                    }
                }
            }
        }
        /// <summary>
        /// Returns a copy of the callback list so callers can iterate it outside the lock while
        /// others register; a value outside the enum returns null.
        /// </summary>
        internal List<SelectionContextRegistryTree> JoinAspect(CallbackOpType opType)
        {
            lock (this.syncRoot)
            {
                List<SelectionContextRegistryTree> list;
                return callbacks.TryGetValue(opType, out list)
                    ? new List<SelectionContextRegistryTree>(list)
                    : null;
            }
        }
    }

    /// <summary>
    /// Watches disk add and remove events, posts a status message for each, and warns once when the
    /// disk holding the current show is removed.
    /// </summary>
    class DeviceStackRegistryTree
    {
        /// <summary>
        /// True after the show's disk was removed and before it has come back with the show file
        /// present; this limits the warning to one per removal.
        /// </summary>
        bool showDiskRemoved = false;
        /// <summary>
        /// Subscribes in the constructor, and no code here unsubscribes, so the handlers stay
        /// attached to the disk manager.
        /// </summary>
        public DeviceStackRegistryTree()
        {
            FileSystemFuncs.DiskMgr.DiskAddHandler += OnDiskAdded;
            FileSystemFuncs.DiskMgr.DiskRemHandler += OnDiskRemoved;
        }

        /// <summary>
        /// Always posts an added message; if a removal warning is pending and the show path is on
        /// this drive and the file exists again, the warning state is reset so a later removal
        /// warns again.
        /// </summary>
        private void OnDiskAdded(String drive)
        {
            string name = FileSystemFuncs.DiskMgr.GetDriveUserName(drive);
            string msg = "Disk " + name + " has been added";
            if (this.showDiskRemoved)
            {
                if (Singleton<NodeRegistryTree>.Instance.Server.State.QuoteSymbol.StartsWith(drive))
                {
                    if (File.Exists(Singleton<NodeRegistryTree>.Instance.Server.State.QuoteSymbol))
                    {
                        this.showDiskRemoved = false;
                    }
                }
            }
            StatusBar.ServerDictionaryRegistryTree.DeployDeviceAndTestStream(new MsgEventArgs(msg, 15));
        }

        /// <summary>
        /// Always posts a removed message first; if the current show path starts with this drive
        /// and no warning is pending, it traces the event and posts a one-time warning.
        /// </summary>
        private void OnDiskRemoved(String drive)
        {
            string name = FileSystemFuncs.DiskMgr.GetDriveUserName(drive);
            string msg = "Disk " + name + " has been removed";
            StatusBar.ServerDictionaryRegistryTree.DeployDeviceAndTestStream(new MsgEventArgs(msg, 15));
            if (Singleton<NodeRegistryTree>.Instance.Server.State.QuoteSymbol.StartsWith(drive))
            {
                if (!this.showDiskRemoved)
                {
                    this.showDiskRemoved = true;
                    SeverityTraces.UserActionTrace.TraceEvent(
                        TraceEventType.Information, 0, "UsbDiskMon: The disk containing the current show has been removed.");
                    WarningMsgEventArgs eventargs = new WarningMsgEventArgs("The disk containing the current show has been removed. The system will not attempt to load any show during next boot.", 15);
                    StatusBar.ServerDictionaryRegistryTree.DeployDeviceAndTestStream(eventargs);
                }
            }
        }
    }

    /// <summary>
    /// Switches the assigner latency mode to InteractiveKind and later restores the mode that was
    /// active before, under syncRoot.
    /// </summary>
    public class XmlFileTypeRegistryTree
    {
        readonly object syncRoot = new object();
        private static readonly TraceSource gcTrace = new SeverityTraceSource("GcControl", SourceLevels.Error, true, false);
        /// <summary>
        /// Mode saved by the first switch; null means no switch is active.
        /// </summary>
        private AssignerLatencyMode? savedLatencyMode = null;
        /// <summary>
        /// Reads the assigner's current latency mode under the lock.
        /// </summary>
        public AssignerLatencyMode JoinAspect
        {
            get
            {
                lock (syncRoot)
                {
                    return Assigner.TheAssigner.GetAssignerLatencyMode();
                }
            }
        }

        /// <summary>
        /// Saves the current mode and switches to InteractiveKind only when nothing is saved yet;
        /// repeated calls before a restore do nothing and keep the first saved mode, so calls do
        /// not nest.
        /// </summary>
        public void UnregisterEditor()
        {
            lock (syncRoot)
            {
                if (!savedLatencyMode.HasValue)
                {
                    savedLatencyMode =
                        Assigner.TheAssigner.GetAssignerLatencyMode();
                    gcTrace.TraceEvent(
                        TraceEventType.Information, 0,
                        "SetInteractiveGcMode called");
                    Assigner.TheAssigner.SetAssignerLatencyMode(AssignerLatencyMode.InteractiveKind);
                }
            }
        }

        /// <summary>
        /// Restores the saved mode and clears it; with nothing saved the call does nothing, so an
        /// extra restore is harmless.
        /// </summary>
        public void InsertPane()
        {
            lock (syncRoot)
            {
                if (savedLatencyMode.HasValue)
                {
                    gcTrace.TraceEvent(
                        TraceEventType.Information, 0,
                        "RestoreGcMode: called");
                    SeverityTraces.SystemEventAlwaysTrace.TraceEvent(
                        TraceEventType.Information, 0,
                        "Project system is forcing two GC collections prior to restoring GC latency mode to {0}.",
                        savedLatencyMode.Value);
                    // Collect, wait for finalizers, collect again: the second pass frees objects
                    // whose finalizers ran in between, before the saved mode is set back.
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                    GC.Collect();
                    Assigner.TheAssigner.SetAssignerLatencyMode(savedLatencyMode.Value);
                    savedLatencyMode = null;
                }
            }
        }
    }

    /// <summary>
    /// Work element data holding archive notes that it writes to and reads from a fixed file in a
    /// given folder.
    /// </summary>
    public class ViewStreamRegistryTree : WorkElementData, TeltanexCollectionRegistryTree
    {
        private ArchiveNotes notes;
        public ViewStreamRegistryTree() { }
        public ArchiveNotes Notes
        {
            get
            {
                return notes;
            }
            set
            {
                notes = value;
            }
        }
        /// <summary>
        /// Writes the current notes to the notes file inside the folder, so "C:\Archive" gives
        /// "C:\Archive\Notes.xml".
        /// </summary>
        public void ProcessSolution(String folder)
        {
            FileSerializableObject<ArchiveNotes>.CheckMenuItem(Notes, Path.Combine(folder, AttachConfig()));
        }
        /// <summary>
        /// Replaces Notes with whatever is read from the notes file in the folder.
        /// </summary>
        public void CopyBookmark(String folder)
        {
            Notes = FileSerializableObject<ArchiveNotes>.ExtractBuilder(Path.Combine(folder, AttachConfig()));
        }
        /// <summary>
        /// Fixed file name used by both the save and the load path.
        /// </summary>
        public string AttachConfig()
        {
            return "Notes.xml";
        }
    }
}
