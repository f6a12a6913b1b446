/*
 * Holds named project items with their serializers and, on request, loads, saves, clears and
 * version-checks them as byte arrays. Setup comes first: items, serializers and scheme callbacks
 * are registered while the client is not ready, then ShowXmlFile marks it ready, passes the
 * permanent names to the item collection and raises ReadyStateChanged, after which registration
 * throws. NotifyCommandModeChange then switches the command mode; load, wait and clear calls need
 * Load mode and save calls need Save mode. Saved data is a header from ProcessContextServerLayout
 * followed by the serialized memento, and loading skips the first 0x100 bytes before
 * deserializing. lockObject guards the item collection and state, commandModeLock guards the mode.
 */
namespace Project
{
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkUtils;
    using PRIRORA.ProjectLib;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.ServiceModel;
    using System.Threading;
    using ProtoBuf;
    using ProtoBuf.Meta;
    using System.IO;

    public class MenuScopeServerLayout : IProjectClient
    {
        /// <summary>
        /// Backing delegates for the two events; the accessors swap them with
        /// Interlocked.CompareExchange instead of a lock, and callers copy them to a local before
        /// invoking.
        /// </summary>
        private EventHandler readyStateChanged;
        private EventHandler<CommandModeChangedEventArgs> commandModeChanged;
        private static readonly SeverityTraceSource TraceSrc = new SeverityTraceSource("ProjectClient", true);

        /// <summary>
        /// Guards projectItems, permanentItemNames and the ready transition; Monitor locks are
        /// reentrant, so helpers such as AttachContext and ProcessTextFile can take it again under
        /// a caller that already holds it.
        /// </summary>
        private readonly object lockObject = new object();
        /// <summary>
        /// Guards only commandMode. NotifyCommandModeChange is the only place here that nests the
        /// two locks, taking lockObject (via AttachContext) inside this one; keeping that order
        /// avoids a deadlock.
        /// </summary>
        private readonly object commandModeLock = new object();
        private readonly FormListServerLayout projectItems = new FormListServerLayout();
        /// <summary>
        /// Passed to the item collection each time ShowXmlFile runs; starts empty and is replaced
        /// wholesale by EditDrive.
        /// </summary>
        private IEnumerable<string> permanentItemNames = new List<string>();
        private CommandMode commandMode;
        private ClientDetails details;
        private Guid id;
        private ClientState currentState;

        /// <summary>
        /// Each instance gets a fresh Guid, so two clients built with the same type, name and id
        /// still differ in UniqueId; the MAC address comes from the shared HostNetworkInfo
        /// singleton.
        /// </summary>
        public MenuScopeServerLayout(ComponentType compType, string compName, uint compId)
        {
            this.id = Guid.NewGuid();
            this.Details = new ClientDetails(compType, Environment.MachineName, compName, compId);
            this.Details.MacAddress = Singleton<HostNetworkInfo>.Instance.GetMainMacAddress();
        }

        public event EventHandler ReadyStateChanged
        {
            // Lock-free subscribe: the combined delegate is published only if the field still
            // holds the value it was built from; if another thread changed it meanwhile,
            // CompareExchange returns the newer value and the loop retries from it, so no
            // concurrent subscription is lost.
            add
            {
                EventHandler ev = this.readyStateChanged;
                EventHandler comparand;
                do
                {
                    comparand = ev;
                    EventHandler value2 = (EventHandler) Delegate.Combine(comparand, value);
                    ev = Interlocked.CompareExchange<EventHandler>(ref this.readyStateChanged, value2, comparand);
                }
                while (ev != comparand);
            }
            // Same retry loop with Delegate.Remove; removing a handler that was never added leaves
            // the delegate unchanged and the exchange succeeds at once.
            remove
            {
                EventHandler ev = this.readyStateChanged;
                EventHandler comparand;
                do
                {
                    comparand = ev;
                    EventHandler value2 = (EventHandler) Delegate.Remove(comparand, value);
                    ev = Interlocked.CompareExchange<EventHandler>(ref this.readyStateChanged, value2, comparand);
                }
                while (ev != comparand);
            }
        }

        /// <summary>
        /// Same compare-and-swap pattern as ReadyStateChanged, applied to the command-mode
        /// delegate.
        /// </summary>
        public event EventHandler<CommandModeChangedEventArgs> CommandModeChanged
        {
            add
            {
                EventHandler<CommandModeChangedEventArgs> ev = this.commandModeChanged;
                EventHandler<CommandModeChangedEventArgs> comparand;
                do
                {
                    comparand = ev;
                    EventHandler<CommandModeChangedEventArgs> value2 = (EventHandler<CommandModeChangedEventArgs>) Delegate.Combine(comparand, value);
                    ev = Interlocked.CompareExchange<EventHandler<CommandModeChangedEventArgs>>(ref this.commandModeChanged, value2, comparand);
                }
                while (ev != comparand);
            }
            remove
            {
                EventHandler<CommandModeChangedEventArgs> ev = this.commandModeChanged;
                EventHandler<CommandModeChangedEventArgs> comparand;
                do
                {
                    comparand = ev;
                    EventHandler<CommandModeChangedEventArgs> value2 = (EventHandler<CommandModeChangedEventArgs>) Delegate.Remove(comparand, value);
                    ev = Interlocked.CompareExchange<EventHandler<CommandModeChangedEventArgs>>(ref this.commandModeChanged, value2, comparand);
                }
                while (ev != comparand);
            }
        }

        public ClientDetails Details
        {
            get => 
                this.details;
            private set => 
                this.details = value;
        }

        public Guid UniqueId
        {
            get => 
                this.id;
            private set => 
                this.id = value;
        }

        public ClientState CurrentClientState
        {
            get => 
                this.currentState;
            set => 
                this.currentState = value;
        }

        /// <summary>
        /// Splits the two phases: AddProjectItem and ChangeGroup throw when this is true, while
        /// GetPermanentProjectItemsNames and NotifyCommandModeChange throw when it is false.
        /// </summary>
        public bool ReadyForLoadOrSave =>
            (this.CurrentClientState == ClientState.ReadyForLoadOrSave);

        /// <summary>
        /// Read under commandModeLock; LoadProjectItem, WaitForLoadCompletion and ClearProjectItem
        /// require Load, SaveProjectItem requires Save. The lock is not held across the caller's
        /// work, so the mode may change right after this returns.
        /// </summary>
        public CommandMode UpdateDisk
        {
            get
            {
                lock (this.commandModeLock)
                {
                    return this.commandMode;
                }
            }
        }

        /// <summary>
        /// The state is set before ProcessTextFile runs, and ReadyStateChanged handlers run while
        /// lockObject is still held, so other threads calling locked members wait until the
        /// handlers return. Exceptions, including a handler's, are only traced; if ProcessTextFile
        /// throws, the state stays ReadyForLoadOrSave and no event is raised.
        /// </summary>
        public void ShowXmlFile()
        {
            try
            {
                EventHandler handler;
                lock (this.lockObject)
                {
                    this.CurrentClientState = ClientState.ReadyForLoadOrSave;
                    this.ProcessTextFile();
                    handler = this.readyStateChanged;
                    if (handler != null)
                    {
                        handler(this, new EventArgs());
                    }
                }
            }
            catch (Exception e)
            {
                TraceSrc.TraceEvent(TraceEventType.Error, 0, "SetReadyForLoad: exception {0}", new object[] { e });
            }
        }

        /// <summary>
        /// Registration phase only: once ShowXmlFile has run this throws InvalidOperationException.
        /// </summary>
        public void AddProjectItem(IProjectItem projectItem, MementoSerializationScheme defaultSerializationScheme)
        {
            lock (this.lockObject)
            {
                if (this.ReadyForLoadOrSave)
                {
                    throw new InvalidOperationException("Cannot add IProjectItem to Client at this point");
                }
                this.projectItems.DisconnectAspect(projectItem, defaultSerializationScheme);
            }
        }

        /// <summary>
        /// Unlike AddProjectItem, the indexed add and remove requests are not gated on the ready
        /// state; both pass the item with an Add or Remove registry type to the same collection
        /// call.
        /// </summary>
        public void RequestAddIndexedProjectItem(IProjectItem indexedItem)
        {
            lock (this.lockObject)
            {
                this.projectItems.ExitActivator(indexedItem, RegistryTypeServerLayout.Add);
            }
        }

        public void RequestRemoveIndexedProjectItem(IProjectItem indexedItem)
        {
            lock (this.lockObject)
            {
                this.projectItems.ExitActivator(indexedItem, RegistryTypeServerLayout.Remove);
            }
        }

        /// <summary>
        /// The four serializer registration methods differ only in the serializer built
        /// (DeviceFactoryServerLayout from known types, DeploymentSetServerLayout from a protobuf
        /// type model) and in the isIndexed flag; all go through ChangeGroup, so all throw once the
        /// client is ready.
        /// </summary>
        public void AddDataContractLz4Serialization(IProjectItem item, List<Type> knownTypes)
        {
            this.ChangeGroup(item, new DeviceFactoryServerLayout(knownTypes), false);
        }

        public void AddProtoBufSerialization(IProjectItem item, RuntimeTypeModel typeData)
        {
            this.ChangeGroup(item, new DeploymentSetServerLayout(typeData), false);
        }

        public void SetIndexedItemDefaultSerializationScheme(IProjectItem item, MementoSerializationScheme scheme)
        {
            this.projectItems.DisableWindow(item, scheme);
        }

        public void AddIndexedItemDataContractLz4Serialization(IProjectItem item, List<Type> knownTypes)
        {
            this.ChangeGroup(item, new DeviceFactoryServerLayout(knownTypes), true);
        }

        public void AddIndexedItemProtoBufSerialization(IProjectItem item, RuntimeTypeModel typeData)
        {
            this.ChangeGroup(item, new DeploymentSetServerLayout(typeData), true);
        }

        /// <summary>
        /// Valid only after ShowXmlFile; the names come from the collection, not straight from
        /// permanentItemNames.
        /// </summary>
        IEnumerable<string> IProjectClient.GetPermanentProjectItemsNames()
        {
            lock (this.lockObject)
            {
                if (!this.ReadyForLoadOrSave)
                {
                    throw new InvalidOperationException("Cannot run operation on non-ready Client");
                }
                return this.projectItems.NavigateDialog();
            }
        }

        /// <summary>
        /// Null data returns silently. Lookup and deserialization happen under lockObject, but
        /// item.Load runs after the lock is released, so other locked calls are not held up by the
        /// load. A missing item is traced and ignored. Subtracting two int TickCount values gives
        /// the right elapsed milliseconds even across its wrap, as long as the interval is under
        /// about 24.9 days.
        /// </summary>
        void IProjectClient.LoadProjectItem(string name, byte[] tmData)
        {
            if (this.UpdateDisk != CommandMode.Load)
            {
                throw new InvalidOperationException("LoadProjectItem: bad command mode!");
            }
            TraceSrc.TraceEvent(TraceEventType.Information, 0, "LoadProjectItem started for {0}.", new object[] { name });
            if (tmData == null)
            {
                return;
            }
            int tickCount = Environment.TickCount;
            ProjectItemMemento memento = null;
            IProjectItem item = null;
            lock (this.lockObject)
            {
                item = this.QuoteAddin(name);
                if (item != null)
                {
                    memento = this.ExitPlugin(item, tmData);
                }
                else
                {
                    TraceSrc.TraceEvent(TraceEventType.Error, 0, "LoadProjectItem: item \"{0}\" does not exist", new object[] { name });
                    return;
                }
            }
            // With non-null data ExitPlugin returns the deserializer's result, so this fires only
            // if Deserialize itself yields null.
            if (memento == null)
            {
                throw new NullReferenceException("Null memento for item '" + item.Name() + "'");
            }
            item.Load(memento);
            int finishTickCount = Environment.TickCount;
            TraceSrc.TraceEvent(TraceEventType.Information, 0, "LoadProjectItem finished for {0} after {1}ms.", new object[] { name, finishTickCount - tickCount });
        }

        /// <summary>
        /// Unlike LoadProjectItem, the wait runs while lockObject is held, so every other locked
        /// member of this client blocks until the item finishes loading. A missing item only gets
        /// QuoteAddin's warning.
        /// </summary>
        void IProjectClient.WaitForLoadCompletion(string name)
        {
            if (this.UpdateDisk != CommandMode.Load)
            {
                throw new InvalidOperationException("WaitForLoadCompletion: bad command mode!");
            }
            lock (this.lockObject)
            {
                int tickCount = Environment.TickCount;
                TraceSrc.TraceEvent(TraceEventType.Information, 0, "WaitForLoadCompletion started for {0}.", new object[] { name });
                IProjectItem item = this.QuoteAddin(name);
                if (item != null)
                {
                    item.WaitForLoadCompletion();
                }
                int finishTickCount = Environment.TickCount;
                TraceSrc.TraceEvent(TraceEventType.Information, 0, "WaitForLoadCompletion finished for {0} after {1}ms.", new object[] { name, finishTickCount - tickCount });
            }
        }

        /// <summary>
        /// Returns null when no data is produced: SaveUnsaved on a clean item, an unknown mode, or
        /// a null memento from the item's Save. A missing item throws here, unlike the load path,
        /// which ignores it.
        /// </summary>
        byte[] IProjectClient.SaveProjectItem(string name, SaveRequestDataMode mode)
        {
            if (this.UpdateDisk != CommandMode.Save)
            {
                throw new InvalidOperationException("SaveProjectItem: bad command mode!");
            }
            byte[] bufferCache;
            lock (this.lockObject)
            {
                IProjectItem item = this.QuoteAddin(name);
                bufferCache = null;
                if (item == null)
                {
                    throw new InvalidOperationException("SaveProjectItem: missing Project item: " + name);
                }
                TraceSrc.TraceEvent(TraceEventType.Information, 0, "SaveProjectItem started for {0}, mode={1}.", new object[] { name, mode });
                int tickCount = Environment.TickCount;
                // Read once, before any mode clears it.
                bool flag = item.UnsavedData();
                switch (mode)
                {
                    // Serializes the item but leaves its unsaved flag as it was.
                    case SaveRequestDataMode.SaveQuery:
                        bufferCache = this.CloseFunction(item);
                        break;

                    // Example: flag false gives a null result and the flag stays false; flag true
                    // clears it and returns the serialized data.
                    case SaveRequestDataMode.SaveUnsaved:
                        if (flag)
                        {
                            item.ClearUnsavedDataFlag();
                            bufferCache = this.CloseFunction(item);
                        }
                        break;

                    // Always serializes and clears the flag, whatever its value.
                    case SaveRequestDataMode.SaveAll:
                        item.ClearUnsavedDataFlag();
                        bufferCache = this.CloseFunction(item);
                        break;

                    default:
                        TraceSrc.TraceEvent(TraceEventType.Error, 0, "SaveProjectItem: unknown save mode {0}", new object[] { mode });
                        break;
                }
                TraceSrc.TraceEvent(TraceEventType.Information, 0, "SaveProjectItem finished for {0}, incremental={1} after {2}.", new object[] { name, mode, Environment.TickCount - tickCount });
            }
            return bufferCache;
        }

        /// <summary>
        /// The lookup runs under lockObject but Clear runs outside it; a missing item is only
        /// traced.
        /// </summary>
        void IProjectClient.ClearProjectItem(string name)
        {
            if (this.UpdateDisk != CommandMode.Load)
            {
                throw new InvalidOperationException("ClearProjectItem: bad command mode!");
            }
            TraceSrc.TraceEvent(TraceEventType.Information, 0, "ClearProjectItem started for {0}.", new object[] { name });
            IProjectItem item = null;
            lock (this.lockObject)
            {
                item = this.QuoteAddin(name);
            }
            if (item != null)
            {
                item.Clear();
            }
            TraceSrc.TraceEvent(TraceEventType.Information, 0, "ClearProjectItem finished for {0}.", new object[] { name });
        }

        /// <summary>
        /// Every exception, including the not-ready InvalidOperationException below, is caught and
        /// traced, so callers never see a failure. Example: Load to NoOp calls
        /// GcModeControl.DisconnectAspect, then AttachContext, stores NoOp and raises
        /// CommandModeChanged with OldMode Load and NewMode NoOp.
        /// </summary>
        void IProjectClient.NotifyCommandModeChange(CommandMode mode)
        {
            TraceSrc.TraceEvent(TraceEventType.Information, 0, "NotifyCommandModeChange to {0} called for client {1}.", new object[] { mode, this.Details });
            try
            {
                if (!this.ReadyForLoadOrSave)
                {
                    TraceSrc.TraceEvent(TraceEventType.Error, 0, "NotifyCommandModeChange: Cannot process if not ready");
                    throw new InvalidOperationException("Cannot run operation on non-ready Client");
                }
                CommandMode oldMode;
                lock (this.commandModeLock)
                {
                    // Repeating the current mode changes nothing and raises no event; a repeat of
                    // any mode other than NoOp is traced as a warning.
                    if (this.commandMode == mode)
                    {
                        if (this.commandMode != CommandMode.NoOp)
                        {
                            TraceSrc.TraceEvent(TraceEventType.Warning, 0, "NotifyCommandModeChange called with {0}, but already in this mode!", new object[] { mode });
                        }
                        return;
                    }
                    oldMode = this.commandMode;
                    switch (mode)
                    {
                        case CommandMode.NoOp:
                            // DisconnectAspect is called only on a Load-to-NoOp change; Load to
                            // Save does not call it.
                            if (oldMode == CommandMode.Load)
                            {
                                Singleton<StubProviderServerLayout>.Instance.GcModeControl.DisconnectAspect();
                            }
                            // Takes lockObject while commandModeLock is held, the one nesting
                            // order used by this class.
                            this.AttachContext();
                            break;

                        case CommandMode.Save:
                            break;

                        case CommandMode.Load:
                            Singleton<StubProviderServerLayout>.Instance.GcModeControl.PrintStub();
                            break;
                    }
                    this.commandMode = mode;
                }
                // Raised after commandModeLock is released, so handlers may read UpdateDisk
                // without deadlocking; copying the delegate to a local first keeps a concurrent
                // unsubscribe from nulling it between the check and the call.
                EventHandler<CommandModeChangedEventArgs> commandModeChanged = this.commandModeChanged;
                if (commandModeChanged != null)
                {
                    commandModeChanged(this, new CommandModeChangedEventArgs { OldMode = oldMode, NewMode = mode });
                }
            }
            catch (Exception ex)
            {
                TraceSrc.TraceEvent(TraceEventType.Error, 0, "NotifyCommandModeChange: threw {0}", new object[] { ex });
            }
        }

        /// <summary>
        /// Not gated on the ready state. When BatchBuildIcon gets a callback for an item from the
        /// collection, the callback picks the scheme from the data version.
        /// </summary>
        public void RegisterItemSerializationSchemeCallback(IProjectItem item, SerializationSchemeDelegate callback)
        {
            lock (this.lockObject)
            {
                this.projectItems.InsertSymbol(item, callback);
            }
        }

        /// <summary>
        /// The data version read from the bytes is offered to the item; a rejected version throws
        /// InvalidDataException, while a missing item or null data is only traced.
        /// </summary>
        public void CheckProjectItemDataVersion(string projectItemName, byte[] dataBytes)
        {
            TraceSrc.TraceEvent(TraceEventType.Information, 0, "CheckProjectItemDataVersion called for {0}.", new object[] { projectItemName });
            lock (this.lockObject)
            {
                IProjectItem item = this.QuoteAddin(projectItemName);
                if (item != null)
                {
                    if (dataBytes != null)
                    {
                        int projectItemDataVersion = ProcessContextServerLayout.SortReference(dataBytes);
                        if (!item.CheckValidDataVersion(projectItemDataVersion))
                        {
                            throw new InvalidDataException("Data too new for " + projectItemName);
                        }
                    }
                    else
                    {
                        TraceSrc.TraceEvent(TraceEventType.Warning, 0, "CheckProjectItemDataVersion called with null data for {0}.", new object[] { projectItemName });
                    }
                }
            }
        }

        void IProjectClient.ClearUnsavedStatusFlag(string name)
        {
            lock (this.lockObject)
            {
                TraceSrc.TraceEvent(TraceEventType.Information, 0, "ClearUnsavedStatusFlag called for {0}.", new object[] { name });
                IProjectItem item = this.QuoteAddin(name);
                if (item != null)
                {
                    item.ClearUnsavedDataFlag();
                }
            }
        }

        /// <summary>
        /// Returns false both for a clean item and for an unknown name, so the result alone cannot
        /// tell them apart.
        /// </summary>
        bool IProjectClient.GetUnsavedStatus(string name)
        {
            bool flag = false;
            lock (this.lockObject)
            {
                flag = false;
                TraceSrc.TraceEvent(TraceEventType.Information, 0, "GetUnsavedStatus called for {0}.", new object[] { name });
                IProjectItem item = this.QuoteAddin(name);
                if (item != null)
                {
                    flag = item.UnsavedData();
                }
            }
            return flag;
        }

        /// <summary>
        /// The status list is taken before AttachContext runs (when includeSavedState is true), and
        /// that same list object is returned.
        /// </summary>
        IEnumerable<ItemStatusData> IProjectClient.GetAllProjectItemsStatus(bool includeSavedState)
        {
            IEnumerable<ItemStatusData> enumerable;
            lock (this.lockObject)
            {
                List<ItemStatusData> list = this.projectItems.AttachNode();
                if (includeSavedState)
                {
                    this.AttachContext();
                }
                enumerable = list;
            }
            return enumerable;
        }

        /// <summary>
        /// Keeps the given sequence reference as is; it is used the next time ShowXmlFile runs
        /// ProcessTextFile.
        /// </summary>
        public void EditDrive(IEnumerable<string> names)
        {
            lock (this.lockObject)
            {
                this.permanentItemNames = names;
            }
        }

        /// <summary>
        /// Used on entering NoOp and by GetAllProjectItemsStatus; it takes lockObject itself, which
        /// is reentrant for callers already holding it.
        /// </summary>
        private void AttachContext()
        {
            lock (this.lockObject)
            {
                this.projectItems.CleanAddin();
            }
        }

        /// <summary>
        /// Called by SaveProjectItem under lockObject. The memento is serialized with the
        /// serializer looked up by the item's name, and a null memento yields null after a warning.
        /// </summary>
        private byte[] CloseFunction(IProjectItem item)
        {
            ProjectItemMemento memento;
            item.Save(out memento);
            if (memento != null)
            {
                IMementoSerializer serializer = this.projectItems.UncheckMethod(item.Name());
                byte[] buffer = serializer.Serialize(memento);
                byte[] buffer2 = ProcessContextServerLayout.DisableWindow(memento, serializer.Scheme);
                TraceSrc.TraceEvent(TraceEventType.Information, 0, "SaveAndSerializeItemMemento: using {0} item {1}", new object[] { serializer.Scheme, item.Name() });
                // Header first, then body: a header of h bytes and a body of b bytes give h + b
                // bytes with the body starting at index h, while ExitPlugin reads the body from
                // offset 0x100.
                return buffer2.Concat<byte>(buffer).ToArray<byte>();
            }
            TraceSrc.TraceEvent(TraceEventType.Warning, 0, "SaveAndSerializeItemMemento: null save data for item {0}", new object[] { item.Name() });
            return null;
        }

        /// <summary>
        /// LoadProjectItem returns early on null data, so from there this always receives non-null
        /// bytes.
        /// </summary>
        private ProjectItemMemento ExitPlugin(IProjectItem item, byte[] tmData)
        {
            if (tmData != null)
            {
                IMementoSerializer serializer = this.BatchBuildIcon(item, tmData);
                // The first 0x100 (256) bytes are skipped as header. Example: 1000 bytes give a
                // 744-byte body; data shorter than 256 bytes gives an empty body, since Skip
                // yields nothing and Take with a non-positive count yields nothing too.
                IEnumerable<byte> source = tmData.Skip<byte>(0x100).Take<byte>(tmData.Length - 0x100);
                return serializer.Deserialize(source.ToArray<byte>());
            }
            TraceSrc.TraceEvent(TraceEventType.Warning, 0, "DeserializeAndLoadItem: null data for item {0}", new object[] { item.Name() });
            return null;
        }

        /// <summary>
        /// If the collection returns a scheme callback for the item, it takes precedence and maps
        /// the data version read from tmData to a scheme. Otherwise the scheme is read from the
        /// data itself, and a failed read leaves no serializer. Either way the first candidate with
        /// a matching Scheme is used; none throws InvalidOperationException.
        /// </summary>
        private IMementoSerializer BatchBuildIcon(IProjectItem item, byte[] tmData)
        {
            IMementoSerializer serializer;
            IEnumerable<IMementoSerializer> source = this.projectItems.GenerateDockingPane(item.Name());
            MementoSerializationScheme scheme;
            SerializationSchemeDelegate schemeCallback = this.projectItems.CheckMenuItem(item);
            if (schemeCallback != null)
            {
                int projectItemDataVersion = ProcessContextServerLayout.SortReference(tmData);
                scheme = schemeCallback(projectItemDataVersion);
                serializer = source.FirstOrDefault<IMementoSerializer>(s => s.Scheme == scheme);
            }
            else if (!ProcessContextServerLayout.CheckMenuItem(tmData, out scheme))
            {
                serializer = null;
            }
            else
            {
                serializer = source.FirstOrDefault<IMementoSerializer>(s => s.Scheme == scheme);
            }
            if (serializer == null)
            {
                throw new InvalidOperationException("Unknown or unregistered serialization scheme for item " + item.Name());
            }
            TraceSrc.TraceEvent(TraceEventType.Information, 0, "GetSerializerForItem: item name '{0}' uses {1}", new object[] { item.Name(), serializer.Scheme });
            return serializer;
        }

        /// <summary>
        /// Shared path for the four Add*Serialization methods; isIndexed goes to the collection and
        /// the trace. It throws once the client is ready, so serializers must be added before
        /// ShowXmlFile.
        /// </summary>
        private void ChangeGroup(IProjectItem item, IMementoSerializer serializer, bool isIndexed)
        {
            lock (this.lockObject)
            {
                TraceSrc.TraceEvent(TraceEventType.Information, 0, "AddSerializer: Adding {0} for {1} item '{2}'", new object[] { serializer.Scheme, isIndexed ? "indexed" : "", item.Name() });
                if (this.ReadyForLoadOrSave)
                {
                    throw new InvalidOperationException("Cannot add IProjectItem serializer to Client at this time");
                }
                this.projectItems.QuoteReference(item, serializer, isIndexed);
            }
        }

        /// <summary>
        /// Every caller here holds lockObject. A missing name returns null after a warning, and
        /// each caller decides: SaveProjectItem throws, the others skip the item.
        /// </summary>
        private IProjectItem QuoteAddin(string name)
        {
            IProjectItem item = this.projectItems.SortReference(name);
            if (item == null)
            {
                TraceSrc.TraceEvent(TraceEventType.Warning, 0, "GetProjectItem: Cannot find Project Item " + name);
            }
            return item;
        }

        /// <summary>
        /// Called from ShowXmlFile, which already holds lockObject; passes the stored names to the
        /// collection.
        /// </summary>
        private void ProcessTextFile()
        {
            lock (this.lockObject)
            {
                this.projectItems.CopyEmulator(this.permanentItemNames);
            }
        }

        /// <summary>
        /// Delegates to Details.
        /// </summary>
        public override string ToString() =>
            this.Details.ToString();
    }
}
