/*
 * Stores generic-storage function data in the project file through one IProjectItem per
 * GenericStorageProjectItemType, all created by the ServerLayout singleton and registered with the
 * client. Functions join per-item lists through PublishSelection or ResolveDeployment, and shared
 * static lists through PublishSelection or CleanComponent. The first Load turns the shared
 * allFunctions list into a lookup keyed by each function's id signature. Load hands each stored
 * value to its function through DeployPackage, but values for legacy-registered functions are
 * buffered until the LegacyLoadOnly item's Load replays them. Save writes savedFunctions, and
 * three flags decide UnsavedData.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;
using Project;
using PRIRORA.AssignerLib;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.DirectData;
using PRIRORA.GenericFunctionLib;
using PRIRORA.UtilsLib;

namespace PRIRORA.GenericFunctionLib
{
    /// <summary>
    /// There is one instance per item type, and behaviour branches on itemType: the two legacy
    /// types skip saving, clearing and version checks.
    /// </summary>
    public class EmulatorProvider : IProjectItem
    {
        /// <summary>
        /// DataMajorVersion returns dataCache, which also caps the major version
        /// CheckValidDataVersion accepts; the minor version is reported but never checked.
        /// </summary>
        public const int dataCache = 2, outputCount = 1; // version numbers: major, minor
        private readonly GenericStorageProjectItemType itemType;
        public EmulatorProvider(GenericStorageProjectItemType itemType) { this.itemType = itemType; }
        private static readonly SeverityTraceSource trace =
                                                        new SeverityTraceSource(
                                                          "GenericStorageProjectItem", SourceLevels.Warning, true, false);
        /// <summary>
        /// Set when Load buffered a value for a legacy-registered function; together with
        /// notSavedSinceLoad it forces UnsavedData to true until the next Save.
        /// </summary>
        private bool loadedFromLegacy;
        /// <summary>
        /// dataChanged starts true, so a new item reports unsaved data until ClearUnsavedDataFlag
        /// or a Load that reaches its try block resets it; List and Clear set it again.
        /// </summary>
        private bool dataChanged = true, notSavedSinceLoad = true;
        /// <summary>
        /// assignedFunctions gets every function from PublishSelection and ResolveDeployment and is
        /// what Clear walks; savedFunctions is what Save writes, and ownFunctions is used only to
        /// notice functions loaded from another item's data.
        /// </summary>
        private readonly List<StoreTree> assignedFunctions = new List<StoreTree>();
        private readonly List<StoreTree> savedFunctions = new List<StoreTree>();
        private readonly List<StoreTree> ownFunctions = new List<StoreTree>();

        // IProjectItem implementation
        string IProjectItem.Name() { return itemType.ToString(); }
        string IProjectItem.FileName() { return itemType.ToString(); }  // obsolete
        int IProjectItem.DataMajorVersion() { return dataCache; }
        int IProjectItem.DataMinorVersion() { return outputCount; }
        /// <summary>
        /// Order matters across items: the LegacyBeforeLoad item empties the shared buffer,
        /// ordinary items fill it through LoadFunction, and the LegacyLoadOnly item replays only
        /// what earlier Load calls buffered.
        /// </summary>
        void IProjectItem.Load(byte[] data)
        {
            if (itemType == GenericStorageProjectItemType.LegacyBeforeLoad) { legacyValues.Clear(); return; }
            if (itemType == GenericStorageProjectItemType.LegacyLoadOnly)
            {
                // Each buffered value goes by NameKey to the function registered through
                // CleanComponent; a key with no such function is logged as an error and skipped.
                foreach (FuncStore value in legacyValues)
                {
                    StoreTree dict;
                    if (legacyFunctions.TryGetValue(value.NameKey, out dict))
                        dict.DeployPackage(value.FuncVal);
                    else trace.TraceEvent(TraceEventType.Error, 0,
                        "Data found in legacy values list has no function {0}", value.NameKey);
                }
                return;
            }

            // A null payload only logs a warning and returns before the try block, so dataChanged
            // keeps its previous value.
            if (data == null)
            {
                trace.TraceEvent(TraceEventType.Warning, 0,
                    "No project data for project item \"{0}\".", ((IProjectItem)this).Name());
                return;
            }

            // The finally clears dataChanged whether the payload loads, fails to deserialize or
            // has the wrong memento type, so a failed load reports no unsaved changes.
            try
            {
                loadedFromLegacy = false;
                notSavedSinceLoad = true;

                var memento = ((IProjectItem)this).DeserializeData(data);
                if (memento == null || memento.Memento == null)
                {  // could not deserialize?
                    throw new NullReferenceException("Memento is null.");
                }

                // functionsById is static, so it is built once per process from allFunctions as it
                // stands at the first load, and later loads by any item reuse it.
                if (functionsById == null) { BuildFunctionDictionary(); }

                var genericStorageMemento = memento.Memento as GenericStorageMemento;
                if (genericStorageMemento == null)
                {   // does not contain data expected from this project item?
                    throw new InvalidCastException(string.Format("Memento is of type {0}, but expected {1}.",
                                                                 memento.Memento.GetType(), typeof(GenericStorageMemento)));
                }

                // b records whether any stored entry matched no known function; one warning covers
                // them all, and matched entries are still loaded.
                bool b = false;
                foreach (var func in genericStorageMemento.PrintFile)
                {   // Find all dialogs in the memento file
                    if (!LoadFunction(func)) b = true;
                }

                if (b)
                {
                    trace.TraceEvent(TraceEventType.Warning, 0, "Some functions for project item " +
                        "\"{0}\" were not found.", ((IProjectItem)this).Name());
                }
            }
            finally { dataChanged = false; }
        }
        void IProjectItem.WaitForLoadCompletion() { }

        /// <summary>
        /// AddFunction uses Dictionary.Add, so two functions with the same id signature string make
        /// this build throw ArgumentException.
        /// </summary>
        private void BuildFunctionDictionary()
        {
            functionsById = new Dictionary<string, StoreTree>();
            if (addFunctionToDictionary == null) { addFunctionToDictionary = AddFunction; }
            allFunctions.ForEach(addFunctionToDictionary);
        }

        /// <summary>
        /// This list is shared by every item: it collects functions from PublishSelection and
        /// CleanComponent and is the source of functionsById.
        /// </summary>
        private static readonly List<StoreTree> allFunctions = new List<StoreTree>();
        /// <summary>
        /// Keyed by id signature and filled only by CleanComponent; a loaded key found here is
        /// buffered into legacyValues instead of being deployed.
        /// </summary>
        private static readonly Dictionary<string, StoreTree> legacyFunctions = new Dictionary<string, StoreTree>();
        
        /// <summary>
        /// Holds values between the ordinary items' loads and the LegacyLoadOnly replay; the
        /// LegacyBeforeLoad item's Load clears it.
        /// </summary>
        private static readonly List<FuncStore> legacyValues = new List<FuncStore>();
        private static Dictionary<string, StoreTree> functionsById;
        private static Action<StoreTree> addFunctionToDictionary;
        /// <summary>
        /// Returns false only for an unknown NameKey; a legacy key returns true even though its
        /// value is only buffered, not yet deployed.
        /// </summary>
        private bool LoadFunction(FuncStore funcStore)
        {
            StoreTree broker;
            if (functionsById.TryGetValue(funcStore.NameKey, out broker))
            {   // create function, hand serialized data to function
                // The linear ownFunctions scan runs only when verbose tracing is on.
                if (trace.Switch.ShouldTrace(TraceEventType.Verbose))
                {   // let user know if function was moved to potentially different project item
                    if (!ownFunctions.Exists(function => function == broker))
                        trace.TraceEvent(TraceEventType.Verbose, 0,
                            "LoadFromMementoData: {0} has moved to new item from {1}",
                                                       funcStore.NameKey, itemType);
                }
                if (legacyFunctions.ContainsKey(funcStore.NameKey))
                {   // IAssignableFunction dictionary from server legacy data (and we have to rebuild dictionary)
                    legacyValues.Add(funcStore);
                    loadedFromLegacy = true;
                    return true;
                }
                broker.DeployPackage(funcStore.FuncVal);
                return true;
            }
            trace.TraceEvent(TraceEventType.Information, 0,
                                               "LoadFromMementoData: ({0}) : function {1} does not exist in dictionary.",
                                                           itemType, funcStore.NameKey);
            return false;
        }

        // project item memento 
        void IProjectItem.Save(out byte[] data)
        {
            // Legacy items write nothing, but the out parameter is still assigned null.
            if (itemType == GenericStorageProjectItemType.LegacyBeforeLoad ||
                itemType == GenericStorageProjectItemType.LegacyLoadOnly)
            {
                data = null; return;
            }
            // Only functions added through PublishSelection are written; those from
            // ResolveDeployment or CleanComponent are not.
            var stateName = new GenericStorageMemento(savedFunctions);
            IProjectItem closure = this;
            // UnsavedData is read here, before notSavedSinceLoad is cleared below, so the payload
            // records the state from before this save.
            var assigner = new ProjectItemMemento(stateName, closure.Name(), closure.FileName(),
                                                          closure.DataMajorVersion(), closure.DataMinorVersion(),
                                                          closure.UnsavedData());

            data = closure.SerializeData(assigner);
            // Save does not clear dataChanged; only ClearUnsavedDataFlag and Load do, so
            // UnsavedData can stay true after saving.
            notSavedSinceLoad = false;
        }
        void IProjectItem.ClearUnsavedDataFlag() { dataChanged = false; }

        /// <summary>
        /// Example: after a Load that buffered legacy values, loadedFromLegacy and
        /// notSavedSinceLoad are both true, so this returns true although Load cleared dataChanged;
        /// after a Save it falls back to dataChanged.
        /// </summary>
        bool IProjectItem.UnsavedData()
        {
            if (itemType == GenericStorageProjectItemType.LegacyBeforeLoad ||
                itemType == GenericStorageProjectItemType.LegacyLoadOnly)
            {   // this is a legacy project item - no unsaved data
                return false;
            }
            if (loadedFromLegacy && notSavedSinceLoad) return true;  // from legacy but not saved
            return dataChanged;
        }

        void IProjectItem.Clear()
        {
            if (itemType == GenericStorageProjectItemType.LegacyBeforeLoad ||
                itemType == GenericStorageProjectItemType.LegacyLoadOnly)
            {   // if emulators are no longer defined in this project item, clear() should not remove them
                return;
            }
            // Every assigned function, including those from ResolveDeployment, is given its
            // EditDatabase.ReduceComponent value through DeployPackage.
            foreach (StoreTree newValue in assignedFunctions)
            {   // Tell previously assigned functions to get rid of their emulators:
                newValue.DeployPackage(newValue.EditDatabase.ReduceComponent);
            }
            dataChanged = true;
        }


        byte[] IProjectItem.SerializeData(ProjectItemMemento memento) {
            // The type list names GenericStorageMemento as the memento type DatabaseSet handles;
            // DeserializeData passes the same list.
            return new DatabaseSet().RebuildNode(memento, new List<Type> { typeof(GenericStorageMemento) }); }
        ProjectItemMemento IProjectItem.DeserializeData(byte[] data)
        {
            // A newer major version aborts with InvalidDataException before any parsing.
            if (!((IProjectItem)this).CheckValidDataVersion(data))
                throw new InvalidDataException("Bad data version for " + ((IProjectItem)this).Name());
            return new DatabaseSet().DetachMenu(data, new List<Type> { typeof(GenericStorageMemento) });
        }
        bool IProjectItem.CheckValidDataVersion(byte[] data)
        {
            if (itemType == GenericStorageProjectItemType.LegacyBeforeLoad ||
                itemType == GenericStorageProjectItemType.LegacyLoadOnly)
            {   // this is a legacy project item, so make sure even really old version is OK
                return true;
            }
            // Example: with dataCache 2, a header major version of 1 or 2 passes and 3 fails.
            int versionCount = ClientDataHeader.GetMajorVersion(data);
            return (versionCount <= ((IProjectItem)this).DataMajorVersion());
        }

        // Bookkeeping for project items (for emulators)
        public void PublishSelection(StoreTree function)
        {
            savedFunctions.Add(function);    // so we can save this function upon request
            assignedFunctions.Add(function);
            ownFunctions.Add(function);
            allFunctions.Add(function);
        }
        /// <summary>
        /// Assigned only: Clear will reset this function, but Save will not write it.
        /// </summary>
        public void ResolveDeployment(StoreTree function) { assignedFunctions.Add(function); }
        
        // Supports legacy project items
        public void CleanComponent(StoreTree function)
        {   // Must generate this Id here, for legacy functions
            // The cast requires GenericAssignerFunction to be an AssignableFunction, and
            // registering the same signature twice makes Dictionary.Add throw ArgumentException.
            legacyFunctions.Add(((AssignableFunction)function.EditDatabase.GenericAssignerFunction).Id.SignatureString(), function);
            allFunctions.Add(function);   // also used for new (subscribed to) project item files
        }
        /// <summary>
        /// Any call marks the item as changed; the arguments are ignored.
        /// </summary>
        public void List(DialogCollection collection, ValueEventArgs e) { dataChanged = true; }

        private static void AddFunction(StoreTree function)
        { functionsById.Add(((AssignableFunction)function.EditDatabase.GenericAssignerFunction).Id.SignatureString(), function); }
    }

    /// <summary>
    /// Singleton that creates one EmulatorProvider per enum value and registers each with the
    /// client; the LegacyBeforeLoad item is registered but not kept for lookup.
    /// </summary>
    class ServerLayout : Singleton<ServerLayout>
    {
        readonly Dictionary<GenericStorageProjectItemType, EmulatorProvider> wrapperToken =
                                                                    new Dictionary<GenericStorageProjectItemType, EmulatorProvider>();

        public ServerLayout()
        {   // Create project item object(s) (C class stays open even if user closes project)
            // Enum.GetValues yields values ordered by their underlying numbers, and that is the
            // order in which items are registered here.
            foreach (GenericStorageProjectItemType itemType in Enum.GetValues(typeof(GenericStorageProjectItemType)))
            {
                var newItem = new EmulatorProvider(itemType);
                // may create other (per-instance) project items here as well
                if (itemType != GenericStorageProjectItemType.LegacyBeforeLoad)
                    wrapperToken.Add(itemType, newItem);
                Singleton<Project.ClientResolver>.Instance.Client.AddProjectItem(newItem);
            }
        }
        /// <summary>
        /// The indexer throws KeyNotFoundException for LegacyBeforeLoad, which is never stored.
        /// </summary>
        internal EmulatorProvider ResolveBitmap(GenericStorageProjectItemType itemType)
        {
            var projectItem = wrapperToken[itemType];
            return projectItem;
        }
    }
}
