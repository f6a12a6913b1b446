/*
 * Persists generic function values as one project item per GenericStorageProjectItemType, loading
 * them from and saving them into a GenericStorageMemento. Storages go into per-instance lists for
 * saving and clearing, and into static lookups shared by every item, so a loaded value is matched
 * by function signature whichever item saved it. A loaded value whose signature is also registered
 * as legacy load-only is held in a static deferral list. The LegacyBeforeLoad item empties that
 * list and the LegacyLoadOnly item applies it, so their Load calls must come before and after the
 * normal items.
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
    public class GenericStorageProjectItem : IProjectItem
    {
        /// <summary>
        /// Reported as DataMajorVersion; CheckValidDataVersion accepts stored major versions up to
        /// this one, so 3 or 2 pass and 4 is refused.
        /// </summary>
        public const int CurrentIProjectItemMajorVersion = 3;
        public const int CurrentIProjectItemMinorVersion = 1;
        /// <summary>
        /// The trace level is Warning, so the Verbose checks below skip their work unless the
        /// switch is raised.
        /// </summary>
        private static readonly SeverityTraceSource ItemLog =
            new SeverityTraceSource("GenericStorageProjectItem", System.Diagnostics.SourceLevels.Warning);
        private readonly GenericStorageProjectItemType _type;
        /// <summary>
        /// Holds every regular registration of this item; it is only read by the verbose check in
        /// TestLine.
        /// </summary>
        private readonly List<ShowfileStorageGenericStorage> _allShowfileStorageGenericStorageObjects = new List<ShowfileStorageGenericStorage>();
        /// <summary>
        /// Storages reset by Clear, which holds both regular and clear-only registrations.
        /// </summary>
        private readonly List<ShowfileStorageGenericStorage> _clearOnlyShowfileStorageGenericStorageObjects = new List<ShowfileStorageGenericStorage>();
        /// <summary>
        /// Storages written by Save; only regular registrations land here, so clear-only ones are
        /// reset but never saved.
        /// </summary>
        private readonly List<ShowfileStorageGenericStorage> _isExternalAvailableStorageGenericStorageObjects = new List<ShowfileStorageGenericStorage>();
        /// <summary>
        /// Static and shared by all items: it holds the regular and legacy load-only storages from
        /// which the signature map is built.
        /// </summary>
        private static readonly List<ShowfileStorageGenericStorage> SrcLoadDataLookupList = new List<ShowfileStorageGenericStorage>();
        /// <summary>
        /// Null until the first normal Load builds it and never rebuilt afterwards, so storages
        /// registered later are not found on load.
        /// </summary>
        private static Dictionary<string, ShowfileStorageGenericStorage> _activeFunctionForSignature;
        /// <summary>
        /// Static set of signatures registered as legacy load-only; a loaded value with one of
        /// these signatures is deferred instead of applied at once.
        /// </summary>
        private static readonly Dictionary<string, ShowfileStorageGenericStorage> FunctionIdToFunctionForLegacyData = new Dictionary<string, ShowfileStorageGenericStorage>();
        /// <summary>
        /// Static deferral list of loaded values, filled by TestLine, cleared by the
        /// LegacyBeforeLoad item and applied by the LegacyLoadOnly item.
        /// </summary>
        private static readonly List<FuncStore> LessStrictFunctions = new List<FuncStore>();
        /// <summary>
        /// Starts true, so a new item reports unsaved data before anything is loaded.
        /// </summary>
        private bool _hasUnsavedData = true;
        private bool _isGeneralUnsavedData = true;
        /// <summary>
        /// When set and _isGeneralUnsavedData is also true, UnsavedData stays true after a load
        /// that deferred legacy values, until the next Save clears _isGeneralUnsavedData.
        /// </summary>
        private bool _applyLoadedMementoMarkAsUnsaved;

        public GenericStorageProjectItem(GenericStorageProjectItemType type)
        {
            _type = type;
        }

        string IProjectItem.Name()
        {
            return _type.ToString();
        }

        string IProjectItem.FileName()
        {
            return _type.ToString();
        }

        int IProjectItem.DataMajorVersion()
        {
            return CurrentIProjectItemMajorVersion;
        }

        int IProjectItem.DataMinorVersion()
        {
            return CurrentIProjectItemMinorVersion;
        }

        void IProjectItem.Load(ProjectItemMemento itemMemento)
        {
            // This item carries no data; clearing the deferral list keeps values from an earlier
            // load from being applied again.
            if (_type == GenericStorageProjectItemType.LegacyBeforeLoad)
            {
                LessStrictFunctions.Clear();
                return;
            }

            if (_type == GenericStorageProjectItemType.LegacyLoadOnly)
            {
                // Applies each value that TestLine deferred during the normal items' loads,
                // passing false just as direct applies do.
                foreach (var legacyData in LessStrictFunctions)
                {
                    ShowfileStorageGenericStorage f;
                    if (FunctionIdToFunctionForLegacyData.TryGetValue(legacyData.NameKey, out f))
                    {
                        f.ApplyLoadedShowfileValue(legacyData.FuncVal, false);
                    }
                    else
                    {
                        ItemLog.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Data found in legacy values list has no function {0}", legacyData.NameKey);
                    }
                }

                return;
            }

            // Returns before the try block, so _hasUnsavedData keeps its value when there is no
            // memento.
            if (itemMemento == null)
            {
                ItemLog.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "No project data for project item \"{0}\".", ((IProjectItem)this).Name());
                return;
            }

            try
            {
                // Reset on each load; TestLine sets it again if this memento holds any deferred
                // legacy value.
                _applyLoadedMementoMarkAsUnsaved = false;
                _isGeneralUnsavedData = true;
                if (itemMemento.Memento == null)
                {
                    throw new ArgumentNullException("itemMemento", "Memento is null.");
                }
                // The map is built once, from every storage registered by any item up to the first
                // normal load.
                if (_activeFunctionForSignature == null)
                {
                    ResolveClient();
                }
                var showfileStorageGenericStorage = itemMemento.Memento as GenericStorageMemento;
                if (showfileStorageGenericStorage == null)
                {
                    throw new InvalidCastException(string.Format("Memento is of type {0}, but expected {1}.", itemMemento.Memento.GetType(), typeof(GenericStorageMemento)));
                }

                var functionsNotFound = false;
                // A missing function only sets the flag and is logged; the remaining entries still
                // load.
                foreach (var funcStore in showfileStorageGenericStorage.BuildProject)
                {
                    if (!TestLine(funcStore))
                    {
                        functionsNotFound = true;
                    }
                }
                if (functionsNotFound)
                {
                    ItemLog.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "Some functions for project item \"{0}\" were not found.", ((IProjectItem)this).Name());
                }
            }
            finally
            {
                // Runs even when the memento is null or of the wrong type, so the item reports
                // clean while the exception reaches the caller.
                _hasUnsavedData = false;
            }
        }

        void IProjectItem.WaitForLoadCompletion()
        {
        }

        private void ResolveClient()
        {
            _activeFunctionForSignature = new Dictionary<string, ShowfileStorageGenericStorage>();
            // Dictionary.Add throws ArgumentException if two registered storages share a
            // signature, for example one storage registered both regularly and as legacy
            // load-only.
            SrcLoadDataLookupList.ForEach(func => _activeFunctionForSignature.Add(func.GenericFunction.GenericAssignerFunction.Id.SignatureString(), func));
        }

        private bool TestLine(FuncStore myMementoFunc)
        {
            ShowfileStorageGenericStorage funcJustLoaded;
            if (_activeFunctionForSignature.TryGetValue(myMementoFunc.NameKey, out funcJustLoaded))
            {
                if (ItemLog.Switch.ShouldTrace(System.Diagnostics.TraceEventType.Verbose))
                {
                    // The map spans all items, so a value saved under one item type can load into
                    // a storage registered with another; this is only detected and logged in
                    // verbose tracing.
                    if (!_allShowfileStorageGenericStorageObjects.Exists(f => f == funcJustLoaded))
                    {
                        ItemLog.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "LoadFromMementoData: {0} has moved to new item from {1}", myMementoFunc.NameKey, _type);
                    }
                }
                // Non-legacy signatures are applied at once; legacy ones are queued for the
                // LegacyLoadOnly item and make UnsavedData report true.
                if (!FunctionIdToFunctionForLegacyData.ContainsKey(myMementoFunc.NameKey))
                {
                    funcJustLoaded.ApplyLoadedShowfileValue(myMementoFunc.FuncVal, false);
                    return true;
                }
                LessStrictFunctions.Add(myMementoFunc);
                _applyLoadedMementoMarkAsUnsaved = true;
                return true;
            }

            ItemLog.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "LoadFromMementoData: ({0}) : function {1} does not exist in dictionary.", _type, myMementoFunc.NameKey);
            return false;
        }

        void IProjectItem.Save(out ProjectItemMemento memento)
        {
            // Legacy items produce no memento, so nothing is written for them.
            if (_type == GenericStorageProjectItemType.LegacyBeforeLoad ||
                _type == GenericStorageProjectItemType.LegacyLoadOnly)
            {
                memento = null;
                return;
            }

            var mementoData = new GenericStorageMemento(_isExternalAvailableStorageGenericStorageObjects);
            IProjectItem projectItem = this;
            // UnsavedData is read into the memento before _isGeneralUnsavedData is reset, and
            // _hasUnsavedData is left for ClearUnsavedDataFlag.
            memento = new ProjectItemMemento(mementoData, projectItem.Name(), projectItem.FileName(), projectItem.DataMajorVersion(), projectItem.DataMinorVersion(), projectItem.UnsavedData());
            _isGeneralUnsavedData = false;
        }

        void IProjectItem.ClearUnsavedDataFlag()
        {
            _hasUnsavedData = false;
        }

        bool IProjectItem.UnsavedData()
        {
            if (_type == GenericStorageProjectItemType.LegacyBeforeLoad ||
                _type == GenericStorageProjectItemType.LegacyLoadOnly)
            {
                return false;
            }
            // After a load that deferred legacy values, this returns true until the next Save,
            // whatever _hasUnsavedData holds.
            if (_applyLoadedMementoMarkAsUnsaved && _isGeneralUnsavedData)
            {
                return true;
            }
            return _hasUnsavedData;
        }

        void IProjectItem.Clear()
        {
            if (_type == GenericStorageProjectItemType.LegacyBeforeLoad ||
                _type == GenericStorageProjectItemType.LegacyLoadOnly)
            {
                return;
            }
            // Resets regular and clear-only storages to their function's InitValue, passing true
            // where loads pass false.
            foreach (var f in _clearOnlyShowfileStorageGenericStorageObjects)
            {
                f.ApplyLoadedShowfileValue(f.GenericFunction.InitValue, true);
            }

            _hasUnsavedData = true;
        }

        void IProjectItem.SafeShutdown()
        {
        }

        void IProjectItem.WaitForSafeShutdownCompletion()
        {
        }

        bool IProjectItem.CheckValidDataVersion(int theMajorVersion)
        {
            if (_type == GenericStorageProjectItemType.LegacyBeforeLoad ||
                _type == GenericStorageProjectItemType.LegacyLoadOnly)
            {
                return true;
            }
            // Only the major version is compared; the minor version is not checked.
            return theMajorVersion <= ((IProjectItem)this).DataMajorVersion();
        }

        /// <summary>
        /// After this call the storage is saved, cleared and loadable.
        /// </summary>
        public void RegisterShowfileStorageGenericStorage(ShowfileStorageGenericStorage showfileStorage)
        {
            _isExternalAvailableStorageGenericStorageObjects.Add(showfileStorage);
            _clearOnlyShowfileStorageGenericStorageObjects.Add(showfileStorage);
            _allShowfileStorageGenericStorageObjects.Add(showfileStorage);
            SrcLoadDataLookupList.Add(showfileStorage);
        }

        public void RegisterClearOnlyShowfileStorageGenericStorage(ShowfileStorageGenericStorage clearOnlyShowfileStorage)
        {
            // A clear-only storage is reset by Clear but is never saved or matched on load.
            _clearOnlyShowfileStorageGenericStorageObjects.Add(clearOnlyShowfileStorage);
        }

        public void RegisterLegacyLoadOnlyShowfileStorageGenericStorage(ShowfileStorageGenericStorage loadOnlyShowfileStorage)
        {
            // Dictionary.Add throws if the signature is already registered as legacy load-only; no
            // item saves or clears this storage.
            FunctionIdToFunctionForLegacyData.Add(loadOnlyShowfileStorage.GenericFunction.GenericAssignerFunction.Id.SignatureString(), loadOnlyShowfileStorage);
            SrcLoadDataLookupList.Add(loadOnlyShowfileStorage);		
        }

        public void SetUnsavedData(GenericFunction func, ValueEventArgs ungroupedVal)
        {
            if (ItemLog.Switch.ShouldTrace(System.Diagnostics.TraceEventType.Verbose))
            {
                ItemLog.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "SetUnsavedData called : func={0} val={1}", func, ungroupedVal);
            }
            // Only the flag changes; the function and value are used just for verbose tracing.
            _hasUnsavedData = true;
        }
    }
}
