/*
 * Groups the MementoFileStorageGenericStorage instances that share one file id and category, and
 * collects their values into a signature-keyed dictionary for saving. A loaded dictionary is
 * applied back to them by matching function signatures. Values with no match are handed to the
 * ObsoleteDataMigrationManager together with the signatures still unfilled, and any migrated
 * values it returns are applied the same way. Changes reported by a storage are passed on through
 * the ValueChanged event, and each storage detects change by comparing its function's current
 * value with the last value loaded or saved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.AssignerLib;

namespace PRIRORA.GenericFunctionLib
{
    public class MementoFileStorage
    {
        private FileStorageFileId _fileId;
        private FileStorageCategory _category;
        /// <summary>
        /// Every registered storage, regular and clear-only; clear-only ones are cleared but
        /// neither saved nor counted by ValuesChanged.
        /// </summary>
        private readonly List<MementoFileStorageGenericStorage> _registeredFunctions = new List<MementoFileStorageGenericStorage>();
        /// <summary>
        /// Filled once on the first load from _registeredFunctions, so storages registered after
        /// that are not matched by later loads.
        /// </summary>
        private readonly Dictionary<string, MementoFileStorageGenericStorage> _signatureToMementoMap = new Dictionary<string, MementoFileStorageGenericStorage>();
        private readonly object _sync = new object();
        private readonly ObsoleteDataMigrationManager _obsoleteDataMigrationManager = new ObsoleteDataMigrationManager();

        private static readonly SeverityTraceSource MfLog = new SeverityTraceSource("MementoFileStorage", System.Diagnostics.SourceLevels.Information);

        public MementoFileStorage(FileStorageFileId fileId, FileStorageCategory category)
        {
            _fileId = fileId;
            _category = category;
        }

        public event EventHandler ValueChanged;

        private string FullFileNameIdCategory
        {
            get
            {
                // Used as a log prefix: a file id printing as F and a category printing as C give
                // "F.C".
                return String.Format("{0}.{1}", _fileId, _category);
            }
        }

        public void RegisterMementoFileStorageGenericStorage(MementoFileStorageGenericStorage storage)
        {
            lock (_sync)
            {
                _registeredFunctions.Add(storage);
            }
        }

        public void RegisterMigrationScheme(MigrationScheme migrationScheme)
        {
            _obsoleteDataMigrationManager.RegisterMigrationScheme(migrationScheme);
        }

        private void MapFunctionSignatureToRegisteredFunction()
        {
            // A duplicate signature fails the assertion; if execution continues, Dictionary.Add
            // throws ArgumentException.
            PriroraAssert.Assert(_signatureToMementoMap.Count == 0);
            foreach (var f in _registeredFunctions)
            {
                var sigStr = f.GenericFunction.GenericAssignerFunction.Id.SignatureString();
                PriroraAssert.Assert(
                    !_signatureToMementoMap.ContainsKey(sigStr),
                    FullFileNameIdCategory + " Duplicate function signatures found! (" + sigStr + ")");
                _signatureToMementoMap.Add(sigStr, f);
            }
        }

        public void StorageInstanceValueChanged(MementoFileStorageGenericStorage storageInstance)
        {
            lock (_sync)
            {
                // The signature string is only built when verbose tracing is on.
                if (MfLog.Switch.ShouldTrace(System.Diagnostics.TraceEventType.Verbose))
                {
                    MfLog.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, FullFileNameIdCategory + " StorageInstanceValueChanged for " + storageInstance.FunctionSignature);
                }
                ReplacePage(storageInstance);
            }
        }

        public bool ValuesChanged
        {
            get
            {
                lock (_sync)
                {
                    // Clear-only storages are skipped, so their values never mark the file as
                    // changed.
                    return
                         _registeredFunctions.Any(sf => !sf.IsClearOnly && sf.FunctionValueChanged);
                }
            }
        }

        public void ApplyLoadDataFromMemento(Dictionary<string, ValueEventArgs> signaturesAndValues, int mementoVersion, int currentFileVersion)
        {
            lock (_sync)
            {
                // The map is built lazily; with no registrations it stays empty and the build is
                // simply repeated on each load.
                if (_signatureToMementoMap.Count == 0)
                {
                    MapFunctionSignatureToRegisteredFunction();
                }

                MfLog.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, string.Format("{0} ApplyLoadDataFromMemento Memento func count {1}, registered func count {2}.", FullFileNameIdCategory, signaturesAndValues.Count, _registeredFunctions.Count));
                var unmatchedSignatures = new Dictionary<string, ValueEventArgs>();
                var signaturesApplied = new List<string>();
                // Direct matches are applied first and recorded, so migration is only offered the
                // signatures that are still unfilled.
                foreach (var memento in signaturesAndValues)
                {
                    MementoFileStorageGenericStorage st;
                    if (_signatureToMementoMap.TryGetValue(memento.Key, out st))
                    {
                        st.ApplyLoadedMementoValue(memento.Value);
                        signaturesApplied.Add(memento.Key);
                    }
                    else
                    {
                        unmatchedSignatures.Add(memento.Key, memento.Value);
                    }
                }
                if (unmatchedSignatures.Count > 0)
                {
                    // Migration gets the unmatched values, the registered signatures not yet
                    // applied and both versions; a null result means nothing is migrated.
                    var migratedData = _obsoleteDataMigrationManager.GetMigratedMementoData(unmatchedSignatures, _signatureToMementoMap.Keys.Except(signaturesApplied).ToList(), mementoVersion, currentFileVersion);
                    if (migratedData != null)
                    {
                        foreach (var memento in migratedData)
                        {
                            MementoFileStorageGenericStorage st;
                            // Migrated values for signatures that have no storage are dropped
                            // without a log entry.
                            if (_signatureToMementoMap.TryGetValue(memento.Key, out st))
                            {
                                st.ApplyLoadedMementoValue(memento.Value);
                                signaturesApplied.Add(memento.Key);
                            }
                        }
                    }
                    // Logged only when some values were unmatched: 10 incoming values with 7
                    // direct matches and 1 migrated value log 2/10.
                    if (signaturesApplied.Count < signaturesAndValues.Count)
                    {
                        var notAppliedCount = signaturesAndValues.Count - signaturesApplied.Count;
                        MfLog.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0,
                          string.Format(
                              "{0} ApplyLoadDataFromMemento Can't find functions for {1}/{2} of the incoming load memento values when applying data to {3} functions.", FullFileNameIdCategory, notAppliedCount, signaturesAndValues.Count, _signatureToMementoMap.Count));
                    }
                }

                MfLog.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, FullFileNameIdCategory + " ApplyLoadDataFromMemento finished.");
            }
        }

        public void ClearData()
        {
            lock (_sync)
            {
                foreach (var f in _registeredFunctions)
                {
                    // Every storage, clear-only included, is reset to its InitValue.
                    f.ClearFunctionValue();
                }
            }
        }

        public Dictionary<string, ValueEventArgs> GetValuesForMemento()
        {
            lock (_sync)
            {
                var returnVal = new Dictionary<string, ValueEventArgs>();

                foreach (var f in _registeredFunctions)
                {
                    // Clear-only storages are skipped, since their GetValueForMemento returns
                    // null.
                    if (!f.IsClearOnly)
                    {
                        var valueForMemento = f.GetValueForMemento();
                        // Recording the saved value makes FunctionValueChanged false for this
                        // storage until its value changes again.
                        f.SetLastStorageAppliedValue(valueForMemento);
                        // Dictionary.Add throws if two saved storages share a signature.
                        returnVal.Add(f.FunctionSignature, valueForMemento);
                    }
                }
                return returnVal;
            }
        }

        private void ReplacePage(object mementoFileStorageGenericStorage)
        {
            // The changed storage is the event sender; with no handler attached, nothing happens.
            ValueChanged?.Invoke(mementoFileStorageGenericStorage, EventArgs.Empty);
        }

        public void Show(string preamble)
        {
            Console.WriteLine(preamble + ToString());
            // The header depends on non-clear-only changes, but the loop also lists clear-only
            // storages whose value changed.
            if (ValuesChanged)
            {
                Console.WriteLine(preamble + "Changed functions:");
                foreach (var f in _registeredFunctions)
                {
                    if (f.FunctionValueChanged)
                    {
                        Console.WriteLine(String.Format("{0}{1} {2} {3}", preamble, FullFileNameIdCategory, f.GenericFunction.GenericAssignerFunction.Id, f.ToString()));
                    }
                }
            }
        }

        public void ShowAllFunctions(string preamble)
        {
            foreach (var f in _registeredFunctions)
            {
                Console.WriteLine(String.Format("{0}{1} {2} {3}", preamble, FullFileNameIdCategory, f.GenericFunction.GenericAssignerFunction.Id, f.ToString()));
            }
        }

        public override string ToString()
        {
            // Reading ValuesChanged takes the lock.
            return FullFileNameIdCategory + " " + String.Format(" Changed Data={0}",
                this.ValuesChanged);
        }
    }
}
