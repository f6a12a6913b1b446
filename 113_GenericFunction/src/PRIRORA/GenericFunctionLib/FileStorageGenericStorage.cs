/*
 * Persists the current values of generic functions to one file per FileStorage and restores them
 * when loaded. Each FileStorageGenericStorage registers with a shared FileStorage. A value change
 * marks it pending and restarts a 5-second one-shot timer, so a burst of changes is written once,
 * about 5 s after the last one, on a pool thread. A full LoadValuesFromFile call (no argument)
 * must run before any save can be scheduled, because _loaded gates scheduling. On shutdown a pool
 * task waits up to 15 s for pending flags to clear and then stops all further writes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using PRIRORA.AssignerLib;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;
using PRIRORA.TalbeVik.RobustFile;
using PRIRORA.UtilsLib;

namespace PRIRORA.GenericFunctionLib
{
    public abstract class FileStorageGenericStorage : StorageGenericStorage
    {
        /// <summary>
        /// Returns the FileStorage this instance loads from and saves to; ForceLoad and StoreEvent
        /// both go through it.
        /// </summary>
        protected abstract FileStorage GetFileStorage();

        protected FileStorageGenericStorage(GenericFunction genericFunction) : base(genericFunction)
        {
        }

        /// <summary>
        /// Set only after a value from the file has been applied to this function. Until then
        /// MarkAsRequiringSave does not flag it pending, and a later load can still apply a file
        /// value to it.
        /// </summary>
        private bool HasInitialisedFromFile { get; set; }
        /// <summary>
        /// Cleared by SaveValues just before writing and restored if the write fails;
        /// PrepareForShutdown polls it to decide when saving has finished.
        /// </summary>
        private bool PendingSave { get; set; }

        /// <summary>
        /// Applies only the file entry whose key matches this instance, leaving the other
        /// registered storages and the _loaded flag unchanged.
        /// </summary>
        public void ForceLoad() { GetFileStorage().LoadValuesFromFile(this); }
        /// <summary>
        /// The value arguments are not used: the save later reads CurrentUngroupedValue from every
        /// registered storage.
        /// </summary>
        public override void  StoreEvent(ValueEventArgs ungroupedVal, FunctionNewValueOrigin valueOrigin) { GetFileStorage().MarkAsRequiringSave(this); }
        /// <summary>
        /// Returns the signature string of the assigner function's Id, which is the key each entry
        /// is stored under in the file; the cast throws InvalidCastException if the assigner
        /// function is not an AssignableFunction.
        /// </summary>
        internal string ClearMemory() { return ((AssignableFunction)GenericFunction.GenericAssignerFunction).Id.SignatureString(); }

        protected class FileStorage : IDisposable
        {
            private readonly SeverityTraceSource _severityTraceSource;
            private readonly List<FileStorageGenericStorage> _storageList = new List<FileStorageGenericStorage>();
            private readonly object _syncObject = new object();
            /// <summary>
            /// Debounce delay: each ScheduleSave restarts the countdown, so with changes at 0 s and
            /// 3 s the file is written at about 8 s.
            /// </summary>
            private const int SaveDelayMilliseconds = 5000;
            private Timer _timer;
            private readonly string _filename;
            private bool _loaded;
            /// <summary>
            /// _shuttingDown stops new marks from being accepted; _shutDown, set once
            /// PrepareForShutdown ends its wait, makes SaveValues skip writing.
            /// </summary>
            private bool _shuttingDown;
            private bool _shutDown;
            private bool _disposedValue;

            public FileStorage(SeverityTraceSource trace, string fileName)
            {
                _severityTraceSource = trace;
                _filename = fileName;

                // The handler stays subscribed until Dispose removes it.
                LifetimeManagement.OnBeginShutDown += OnBeginShutDown;
            }

            public void Add(FileStorageGenericStorage fsgs)
            {
                if (fsgs != null)
                {
                    // Under the lock that SaveValues holds while it reads the list on a pool
                    // thread.
                    lock (_syncObject)
                    {
                        _storageList.Add(fsgs);
                    }
                }
            }

            public void MarkAsRequiringSave(FileStorageGenericStorage fsgs)
            {
                // Once shutdown has begun the change is logged and dropped, with no flag set and
                // no timer restart.
                if (_shuttingDown)
                {
                    _severityTraceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, "Unable to mark \"" + fsgs.ClearMemory() + "\" for save during shutdown.");
                    return;
                }

                if (fsgs != null)
                {
                    // A storage that has not yet received its file value is not flagged, though
                    // the timer below may still start.
                    if (fsgs.HasInitialisedFromFile)
                    {
                        fsgs.PendingSave = true;
                    }
                }

                // Before the full load has run no timer is started; LoadValuesFromFile schedules a
                // save itself if any storage is pending by then.
                if (_loaded)
                {
                    ScheduleSave();
                }
            }

            public void PrepareForShutdown()
            {
                _shuttingDown = true;

                int waited = 0;
                // Polls every 100 ms, at most 150 times (15000 ms), until a check under the lock
                // finds no storage with PendingSave; a save in progress holds the same lock, so
                // each check waits for it to finish.
                while (!_shutDown && waited < 15000)
                {
                    lock (_syncObject)
                    {
                        if (!_storageList.Any(i => i.PendingSave))
                        {
                            _shutDown = true;
                        }
                    }

                    if (!_shutDown)
                    {
                        Thread.Sleep(100);
                        waited += 100;
                    }
                }
                // Set even after a timeout, so from here SaveValues writes nothing and any flag
                // still set is reported below instead.
                _shutDown = true;

                // Log any FSGS that still needs saving.
                foreach (FileStorageGenericStorage gs in _storageList.Where(i => i.PendingSave))
                {
                    _severityTraceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, "FileStorageGenericStorage failed to save \"{0}\" before shutting down", gs.ClearMemory());
                }
            }

            private void OnBeginShutDown(object sender, EventArgs e)
            {
                // Registers one progress reporter; progress 100 is reported only if
                // PrepareForShutdown returns without throwing.
                int progressReporter = LifetimeManagement.OnBeginShutDownProgressCombiner.AddReporter(1);
                // The wait of up to 15 s runs on a pool thread so the shutdown event handler
                // returns at once.
                Task.Run(
                    () =>
                    {
                        try
                        {
                            ThreadManager.AddAndSetDebugName("FileStorageGenericStorage.PrepareForShutdown");
                            PrepareForShutdown();
                            LifetimeManagement.OnBeginShutDownProgressCombiner.ReportProgress(progressReporter, 100);
                        }
                        catch (Exception ex)
                        {
                            ((System.Diagnostics.TraceSource)_severityTraceSource).TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "PrepareForShutdown: Exception: {0}", ex);
                            if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                            {
                                // Rethrows from the task only when the process is configured to
                                // terminate on unhandled exceptions; otherwise the error is just
                                // logged.
                                throw;
                            }
                        }
                        finally
                        {
                            ThreadManager.ClearDebugName();
                        }
                    }
                    );
            }

            public void LoadValuesFromFile(FileStorageGenericStorage genericStorageToLoad = null)
            {
                // LoadValuesFromFile and SaveValues both depend on the filename passed to the
                // constructor.
                PriroraAssert.Assert(_filename != null, "The filename for FileStorageGenericStorage must be set before the first load from the file.");

                var foundDataFile = false;
                var loadedData = new List<FuncStore>();

                try
                {
                    if (LegacyRobustFile.Exists(_filename))
                    {
                        // ReadValues turns any deserialization error into FileCorruptException,
                        // which is caught below, so foundDataFile stays false and no stored value
                        // is applied.
                        loadedData = LegacyRobustFile.ReadData<List<FuncStore>>(
                                _filename, ReadValues
                            );

                        foundDataFile = true;
                    }
                }
                catch (Exception ex)
                {
                    ((System.Diagnostics.TraceSource)_severityTraceSource).TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Could not load values from file with: {0}", ex);
                }

                // A null argument means a full load over every registered storage; only a full
                // load marks the FileStorage as loaded.
                var loadAll = genericStorageToLoad == null;

                // Now apply the loaded values to the functions, or function to the functions, whichever is applicable.
                if (foundDataFile)
                {
                    try
                    {
                        foreach (var loadedStore in loadedData)
                        {
                            FileStorageGenericStorage genericStorageInstance;
                            if (loadAll)
                            {
                                // Keys are compared ordinally; entries with no matching registered
                                // storage are ignored.
                                genericStorageInstance = _storageList.Find(i => i.ClearMemory().Equals(loadedStore.NameKey, StringComparison.Ordinal));
                            }
                            else
                            {
                                genericStorageInstance = (genericStorageToLoad.ClearMemory().Equals(loadedStore.NameKey, StringComparison.Ordinal) ? genericStorageToLoad : null);
                            }

                            // An already initialised storage keeps its current value, so a
                            // repeated load does not overwrite values changed since the first
                            // load.
                            if (genericStorageInstance != null && !genericStorageInstance.HasInitialisedFromFile)
                            {
                                var vea = loadedStore.FuncVal;
                                // Entries whose value type the resolver could not find come back
                                // as this placeholder and are skipped, leaving that function's
                                // value and flags unchanged.
                                if (vea.GetType() == typeof(UnresolvedTypeValueEventArgs))
                                {
                                    ((System.Diagnostics.TraceSource)_severityTraceSource).TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Failed to load value for function {0} as it's an unknown type", loadedStore.NameKey);
                                }
                                else
                                {
                                    try
                                    {
                                        // Loading stays true while the value is being applied and
                                        // is reset even if DisconnectDrive throws; the other
                                        // entries are still applied.
                                        genericStorageInstance.Loading = true;
                                        // Applies the stored value with origin Unknown;
                                        // HasInitialisedFromFile is set only if this call returns
                                        // normally.
                                        genericStorageInstance.GenericFunction.DisconnectDrive(vea, false, FunctionNewValueOrigin.Unknown);
                                        genericStorageInstance.HasInitialisedFromFile = true;
                                    }
                                    catch (Exception ex)
                                    {
                                        ((System.Diagnostics.TraceSource)_severityTraceSource).TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Could not set values with: {0}", ex);
                                    }
                                    finally
                                    {
                                        genericStorageInstance.Loading = false;
                                    }
                                }

                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ((System.Diagnostics.TraceSource)_severityTraceSource).TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Could not set values with: {0}", ex);
                    }
                }

                if (loadAll)
                {
                    // From here MarkAsRequiringSave starts the save timer.
                    _loaded = true;

                    // Save the values now if the file didn't exist.
                    // Ie: Create storage file. Note only "if file doesn't exist" - failed to read file should not save it and overwrite the file to prevent rescue.
                    if (!LegacyRobustFile.Exists(_filename) ||
                        _storageList.Any(i => i.PendingSave))
                    {
                        // no file, or has new settings.
                        ((System.Diagnostics.TraceSource)_severityTraceSource).TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Storage file '{0}' not detected. Creating.", _filename);
                        ScheduleSave();
                    }
                }
            }

            private List<FuncStore> ReadValues( Stream stream )
            {
                // The custom resolver maps unknown ValueEventArgs type names to a placeholder, so
                // one unrecognised entry does not fail the whole list.
                DataContractSerializerSettings settings = new DataContractSerializerSettings { DataContractResolver = new GenericStorageDataContractResolver(_severityTraceSource) };
                DataContractSerializer serializer = new DataContractSerializer(typeof(List<FuncStore>), settings);
                try
                {
                    List<FuncStore> loadedData = (List<FuncStore>)serializer.ReadObject(stream);
                    return loadedData;
                }
                catch (Exception ex)
                {
                    ((System.Diagnostics.TraceSource)_severityTraceSource).TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Could not read values from file with: {0}", ex);
                    // The original exception is logged here; callers see only
                    // FileCorruptException.
                    throw new FileCorruptException();
                }
            }

            /// <summary>
            /// Timer callback; state is ignored and the save itself runs on a separate pool task.
            /// </summary>
            public void SaveValuesToFile(object state = null)
            {
                Task.Run(() => SaveValues());
            }

            private static void WriteValues( Stream stream, List< FuncStore > values )
            {
                var serializer = new DataContractSerializer(typeof(List<FuncStore>));
                serializer.WriteObject(stream, values);
            }

            private void ScheduleSave()
            {
                if (_timer == null)
                {
                    // A period of -1 makes the timer fire once; later calls reuse this timer
                    // instead of creating another.
                    _timer = new Timer(SaveValuesToFile, null, SaveDelayMilliseconds, -1);
                }
                else
                {
                    // Restarts the one-shot countdown, postponing a save that was already due.
                    _timer.Change(SaveDelayMilliseconds, -1);
                }
            }

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }   

            protected virtual void Dispose(bool canDisposeManagedObjects)
            {
                // Runs once: a second Dispose does nothing, and the finaliser is suppressed by the
                // public Dispose.
                if (canDisposeManagedObjects && !_disposedValue)
                {
                    _timer?.Dispose();
                    _timer = null;
                    LifetimeManagement.OnBeginShutDown -= OnBeginShutDown;
                    _disposedValue = true;
                }
            }

            private void SaveValues()
            {
                try
                {
                    ThreadManager.AddAndSetDebugName("SaveValuesToFile");

                    PriroraAssert.Assert(_filename != null, "FileStorageGenericStorage: The file must be loaded, and a filename provided, before attempting to save the file");

                    lock (_syncObject)
                    {
                        // After shutdown preparation ends the timer may still fire, but nothing is
                        // written.
                        if (!_shutDown)
                        {
                            // Captured before the flags are cleared, so a failed write can restore
                            // exactly these flags.
                            var pendingItems = _storageList.Where(i => i.PendingSave).ToList();
                            // Flags are cleared before the values are read, so a function marked
                            // while the file is being written keeps its flag for the next save.
                            foreach (var item in _storageList)
                            {
                                item.PendingSave = false;
                            }

                            // Every registered storage is included, not only the pending ones, so
                            // each save writes the full list of current values.
                            var valuesToStore = _storageList.Select(
                                    i => new FuncStore
                                    {
                                        NameKey = i.ClearMemory(),
                                        FuncVal = i.GenericFunction.CurrentUngroupedValue
                                    }
                                ).ToList();

                            try
                            {
                                LegacyRobustFile.WriteData(
                                    _filename, stream => WriteValues(stream, valuesToStore)
                                );
                            }
                            catch (Exception e)
                            {
                                ((System.Diagnostics.TraceSource)_severityTraceSource).TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Could not save values to file with: {0}", e);
                                foreach (var item in pendingItems)
                                {
                                    item.PendingSave = true;
                                }
                                // Retries after another 5 s, repeating until a write succeeds or
                                // shutdown stops further writes.
                                ScheduleSave();
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    ((System.Diagnostics.TraceSource)_severityTraceSource).TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "SaveValuesToFile: {0}", ex);
                    if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                    {
                        throw;
                    }
                }
                finally
                {
                    ThreadManager.ClearDebugName();
                }
            }
        }
    }

    /// <summary>
    /// One stored entry: a function's signature key and its value, serialized by
    /// DataContractSerializer in both the file and the memento.
    /// </summary>
    [DataContract]
    internal class FuncStore
    {
        [DataMember]
        public string NameKey { get; set; }

        [DataMember]
        public ValueEventArgs FuncVal { get; set; }
    }

    /// <summary>
    /// Placeholder that GenericStorageDataContractResolver substitutes for a ValueEventArgs subtype
    /// it cannot resolve; LoadValuesFromFile skips entries of this type.
    /// </summary>
    [DataContract]
    internal class UnresolvedTypeValueEventArgs : ValueEventArgs
    {
    }

    public class GenericStorageDataContractResolver : DataContractResolver
    {
        private readonly SeverityTraceSource _severityTraceSource;

        public GenericStorageDataContractResolver(SeverityTraceSource trace)
        {
            _severityTraceSource = trace;
        }

        public override Type ResolveName(string typeName, string typeNamespace, Type declaredType, DataContractResolver knownTypeResolver)
        {
            // Defers to the serializer's own known-type lookup first and only steps in when that
            // finds nothing.
            Type type = knownTypeResolver.ResolveName(typeName, typeNamespace, declaredType, null);

            // Only unknown names containing ValueEventArgs are replaced; any other unknown name is
            // still returned as null.
            if (type == null && typeName.Contains("ValueEventArgs"))
            {
                ((System.Diagnostics.TraceSource)_severityTraceSource).TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "FileStorageDataContractResolver replacing type {0} with UnresolvedTypeValueEventArgs", typeName);
                type = typeof(UnresolvedTypeValueEventArgs);
            }

            return type;
        }

        public override bool TryResolveType(Type type, Type declaredType, DataContractResolver knownTypeResolver, out XmlDictionaryString typeName, out XmlDictionaryString typeNamespace)
        {
            // Writing uses the default mapping unchanged, since every written type is a real type.
            return knownTypeResolver.TryResolveType(type, declaredType, null, out typeName, out typeNamespace);
        }
    }

    /// <summary>
    /// Snapshot of function values for a project, keyed by the same signature string as the storage
    /// file.
    /// </summary>
    [DataContract]
    public class GenericStorageMemento : ProjectMemento
    {
        [DataMember]
        private List<FuncStore> m_funcList;

        public GenericStorageMemento(IEnumerable<ShowfileStorageGenericStorage> storageList)
        {
            m_funcList = new List<FuncStore>();

            foreach (var storageGenericStorage in storageList)
            {
                GenericFunction gf = storageGenericStorage.GenericFunction;
                // Builds the same key as ClearMemory, directly from the function's assigner Id.
                m_funcList.Add(new FuncStore{NameKey = ((AssignableFunction)gf.GenericAssignerFunction).Id.SignatureString(), FuncVal = gf.CurrentUngroupedValue});
            }
        }

        public ValueEventArgs GetVal(string key)
        {
            // Returns the first entry with an exactly equal key, or null when none matches.
            var fs = m_funcList.Find(i => i.NameKey == key);

            if (fs == null)
                return null;

            return fs.FuncVal;
        }

        /// <summary>
        /// Only replaces the value of an existing entry; an unknown key adds nothing and returns
        /// false.
        /// </summary>
        public bool SetVal(string key, ValueEventArgs val)
        {
            var fs = m_funcList.Find(i => i.NameKey == key);

            if (fs != null)
            {
                fs.FuncVal = val;
            }

            return fs != null;
        }

        /// <summary>
        /// Returns a new list on each access, so callers can add or remove entries without changing
        /// the memento, but the FuncStore objects inside are shared with it.
        /// </summary>
        internal List<FuncStore> BuildProject => new List<FuncStore>(m_funcList);
    }
}
