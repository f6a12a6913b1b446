/*
 * Binds one generic function to a shared MementoFileStorage, picked by file id and category
 * through a static provider that must be set before any instance is created. Each instance
 * remembers the last value it loaded, saved or cleared, and FunctionValueChanged is true whenever
 * the function's current value differs from it. Regular instances report value changes to their
 * file storage and push loaded values into the function through DisconnectDrive. The clear-only
 * variant registers in the same file but ignores stored and loaded values and is only reset by
 * clearing.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.GenericFunctionLib.GenericStorageLib;

namespace PRIRORA.GenericFunctionLib
{
    /// <summary>
    /// Sets clearOnly to true; the regularity picks the default file id.
    /// </summary>
    public class ClearOnlyMementoFileStorageGenericStorage : MementoFileStorageGenericStorage
    {
        public ClearOnlyMementoFileStorageGenericStorage(GenericFunction genericFunction, AssignerRegularity regularity, FileStorageCategory category)
            : base(genericFunction, regularity, category, true)
        {
        }
    }

    public class MementoFileStorageGenericStorage : StorageGenericStorage
    {
        private static SeverityTraceSource _smLog =
            new SeverityTraceSource("MementoFileStorageGenericStorage", System.Diagnostics.SourceLevels.Warning);
        /// <summary>
        /// Constructors use this, so creating an instance before SetMementoFileStorageProvider has
        /// run throws NullReferenceException.
        /// </summary>
        private static IMementoFileStorageProvider _storageProvider;
        private readonly MementoFileStorage _storageInstance;
        private ValueEventArgs _lastStorageAppliedValue;
        private readonly bool _clearOnly;

        /// <summary>
        /// Maps the regularity to its default file id and calls the file id constructor.
        /// </summary>
        public MementoFileStorageGenericStorage(GenericFunction genericFunction, AssignerRegularity regularity, FileStorageCategory category, bool clearOnly = false) 
            : this(genericFunction, MementoFileStorageFileIdMap.GetDefaultFileIdForRegularity(regularity), category, clearOnly)
        {
        }
        public MementoFileStorageGenericStorage(GenericFunction genericFunction, FileStorageFileId fileId, FileStorageCategory category, bool clearOnly = false) : base(genericFunction)
        {
            _storageInstance = _storageProvider.GetMementoFileStorage(fileId, category);
            _storageInstance.RegisterMementoFileStorageGenericStorage(this);
            _clearOnly = clearOnly;
            // Starting from InitValue means a new function that still holds its initial value
            // reports no change.
            _lastStorageAppliedValue = genericFunction.InitValue;
        }

        public bool IsClearOnly
        {
            get { return _clearOnly; }
        }

        public bool FunctionValueChanged
        {
            get
            {
                // Compares with Equals against the last value loaded, saved or cleared.
                return !this.GenericFunction.CurrentUngroupedValue.Equals(_lastStorageAppliedValue);
            }
        }

        public string FunctionSignature
        {
            get
            {
                return this.GenericFunction.GenericAssignerFunction.Id.SignatureString();
            }
        }

        public override void StoreEvent(ValueEventArgs ungroupedVal, FunctionNewValueOrigin valueOrigin)
        {
            // Only regular storages notify the file; the value and origin arguments are not used.
            if (!_clearOnly)
            {
                _storageInstance.StorageInstanceValueChanged(this);
            }
        }

        public void ApplyLoadedMementoValue(ValueEventArgs loadedValue)
        {
            if (_clearOnly)
            {
                return;
            }
            try
            {
                // An equal value skips DisconnectDrive but is still recorded as the last applied
                // value.
                if (!this.GenericFunction.CurrentUngroupedValue.Equals(loadedValue))
                {
                    // Loading is true only while DisconnectDrive runs; the finally block resets it
                    // even when that call throws.
                    Loading = true;
                    this.GenericFunction.DisconnectDrive(loadedValue, false, FunctionNewValueOrigin.Unknown);
                }
                SetLastStorageAppliedValue(loadedValue);
            }
            catch (System.Exception e)
            {
                // The exception is logged and not rethrown, so the remaining values in
                // ApplyLoadDataFromMemento still load.
                _smLog.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, string.Format("ApplyLoadedMementoValue threw on {0}: {1}", this.GenericFunction.GenericAssignerFunction.Id, e));
            }
            finally
            {
                if (Loading)
                {
                    Loading = false;
                }
            }
        }

        public void SetLastStorageAppliedValue(ValueEventArgs valueEventArgs)
        {
            _lastStorageAppliedValue = valueEventArgs;
        }

        public ValueEventArgs GetValueForMemento()
        {
            if (_clearOnly)
            {
                _smLog.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "GetCurrentSavedValue invalid for this ClearOnly instance " + FunctionSignature);
                // Callers must check IsClearOnly first, as MementoFileStorage.GetValuesForMemento
                // does.
                return null;
            }
            return this.GenericFunction.CurrentUngroupedValue;
        }

        public void ClearFunctionValue()
        {
            var cleanValue = this.GenericFunction.InitValue;
            // Unlike ApplyLoadedMementoValue, this always pushes the value and also acts on
            // clear-only instances.
            this.GenericFunction.DisconnectDrive(cleanValue, false, FunctionNewValueOrigin.Unknown);
            SetLastStorageAppliedValue(cleanValue);
        }

        public static void SetMementoFileStorageProvider(IMementoFileStorageProvider storageProvider)
        {
            // A second call fails the assertion.
            PriroraAssert.Assert(_storageProvider == null, "IMementoFileStorageProvider can only be set once.");
            _storageProvider = storageProvider;
        }

        public override string ToString()
        {
            return string.Format("[{0}] (CUR={1}) (DATA={2})", this.GenericFunction.GenericAssignerFunction.Id, this.GenericFunction.CurrentUngroupedValue, _lastStorageAppliedValue);
        }
    }
}
