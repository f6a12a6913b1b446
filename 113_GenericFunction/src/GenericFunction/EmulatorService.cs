using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.GenericFunctionLib
{
    /// <summary>
    /// Project item that loads and saves the values of functions to and from a project.
    /// </summary>
    public class EmulatorService : IProjectItem
    {
        /// <summary>Data major version.</summary>
        public const Int32 firstSession = 2;

        /// <summary>Data minor version.</summary>
        public const Int32 variableDisposed = 1;

        private static readonly SeverityTraceSource trace =
            new SeverityTraceSource("GenericStorageProjectItem", SourceLevels.Warning, true, false);

        /// <summary>
        /// Shared by all project items, so the name lookup finds a function whichever item it was
        /// saved under.
        /// </summary>
        private static readonly List<BitmapLayout> allFunctions = new List<BitmapLayout>();
        private static readonly Dictionary<string, BitmapLayout> legacyFunctions = new Dictionary<string, BitmapLayout>();
        private static readonly List<FuncStore> legacyValues = new List<FuncStore>();

        /// <summary>
        /// Holds both saved and timed functions, since all of them are reset by Clear.
        /// </summary>
        private readonly List<BitmapLayout> clearableFunctions = new List<BitmapLayout>();
        private readonly List<BitmapLayout> savedFunctions = new List<BitmapLayout>();
        private readonly List<BitmapLayout> ownFunctions = new List<BitmapLayout>();

        private bool hasLegacyValues;
        private readonly GenericStorageProjectItemType itemType;
        private bool unsavedData = true;
        private bool notSavedSinceLoad = true;

        private static Dictionary<string, BitmapLayout> functionsByName;

        /// <summary>
        /// Initialises a new instance of the <see cref="EmulatorService"/> class.
        /// </summary>
        /// <param name="loadType">
        /// Type of project item.
        /// </param>
        public EmulatorService(GenericStorageProjectItemType loadType)
        {
            itemType = loadType;
        }

        string IProjectItem.Name()
        {
            return itemType.ToString();
        }

        string IProjectItem.FileName()
        {
            return itemType.ToString();
        }

        /// <summary>
        /// Gets the data version of this type of project item.
        /// </summary>
        int IProjectItem.DataMajorVersion()
        {
            return EmulatorService.firstSession;
        }

        /// <summary>
        /// Gets the data version of this type of project item.
        /// </summary>
        Int32 IProjectItem.DataMinorVersion()
        {
            return EmulatorService.variableDisposed;
        }

        /// <summary>
        /// Load from the project data.
        /// </summary>
        /// <param name="projectItemMemento">
        /// The project Item Memento.
        /// </param>
        void IProjectItem.Load(ProjectItemMemento projectItemMemento)
        {
            // The LegacyBeforeLoad item only empties the legacy values gathered by an earlier
            // load; it has to run before the items that fill it.
            if (itemType == GenericStorageProjectItemType.LegacyBeforeLoad)
            {
                legacyValues.Clear();
                return;
            }

            // The LegacyLoadOnly item applies the values gathered while the other items were
            // loading, so it has to run after them.
            if (itemType == GenericStorageProjectItemType.LegacyLoadOnly)
            {
                foreach (FuncStore legacyValue in legacyValues)
                {
                    BitmapLayout function;
                    if (legacyFunctions.TryGetValue(legacyValue.NameKey, out function))
                    {
                        function.UpdateSymbol(legacyValue.FuncVal);
                    }
                    else
                    {
                        trace.TraceEvent(
                            TraceEventType.Error,
                            0,
                            "Data found in legacy values list has no function {0}",
                            legacyValue.NameKey);
                    }
                }

                return;
            }

            if (projectItemMemento == null)
            {
                trace.TraceEvent(TraceEventType.Warning, 0, "No project data for project item \"{0}\".", ((IProjectItem)this).Name());
                return;
            }

            try
            {
                this.hasLegacyValues = false;
                this.notSavedSinceLoad = true;

                if (projectItemMemento.Memento == null)
                {
                    throw new NullReferenceException("Memento is null.");
                }

                // The dictionary is built on the first load only, so functions registered after
                // that are never found by name.
                if (EmulatorService.functionsByName == null)
                {
                    BuildFunctionDictionary();
                }

                GenericStorageMemento memento = projectItemMemento.Memento as GenericStorageMemento;
                if (memento == null)
                {
                    throw new InvalidCastException(
                        string.Format(
                            "Memento is of type {0}, but expected {1}.",
                            projectItemMemento.Memento.GetType(),
                            typeof(GenericStorageMemento)));
                }

                bool somemissing = false;

                // A missing function does not stop the load; the remaining entries are still
                // applied.
                foreach (FuncStore functionTable in memento.SortAddin)
                {
                    if (!this.LoadFromMementoData(functionTable))
                    {
                        somemissing = true;
                    }
                }

                if (somemissing)
                {
                    trace.TraceEvent(TraceEventType.Warning, 0, "Some functions for project item \"{0}\" were not found.", ((IProjectItem)this).Name());
                }
            }
            finally
            {
                // The finally block means even a failed load leaves the item marked as saved.
                unsavedData = false;
            }
        }

        /// <summary>
        /// Wait for the load to complete.
        /// </summary>
        void IProjectItem.WaitForLoadCompletion()
        {
        }

        private void BuildFunctionDictionary()
        {
            EmulatorService.functionsByName = new Dictionary<string, BitmapLayout>();
            allFunctions.ForEach(AddToDictionary);
        }

        /// <summary>
        /// Occurs once for each function referenced in the project item.
        /// If the function cannot be found, <c>false</c> is returned and a warning is traced.
        /// </summary>
        /// <param name="functionCollection">
        /// Reference name and value of the function to be loaded.
        /// </param>
        /// <returns>
        /// True if load successful.
        /// </returns>
        private bool LoadFromMementoData(FuncStore functionCollection)
        {
            BitmapLayout bitmap;
            if (functionsByName.TryGetValue(functionCollection.NameKey, out bitmap))
            {
                if (trace.Switch.ShouldTrace(TraceEventType.Verbose))
                {
                    if (!this.ownFunctions.Exists(x => x == bitmap))
                    {
                        trace.TraceEvent(TraceEventType.Verbose, 0, "LoadFromMementoData: {0} has moved to new item from {1}", functionCollection.NameKey, this.itemType);
                    }
                }

                // Values for legacy-only functions are put aside for the LegacyLoadOnly item
                // instead of being applied here.
                if (legacyFunctions.ContainsKey(functionCollection.NameKey))
                {
                    legacyValues.Add(functionCollection);
                    this.hasLegacyValues = true;
                }
                else
                {
                    bitmap.UpdateSymbol(functionCollection.FuncVal);
                }

                return true;
            }

            trace.TraceEvent(TraceEventType.Information, 0, "LoadFromMementoData: ({0}) : function {1} does not exist in dictionary.", this.itemType, functionCollection.NameKey);
            return false;
        }

        /// <summary>
        /// Save the project data.
        /// </summary>
        /// <param name="projectItemMemento">
        /// The projectItemMemento.
        /// </param>
        void IProjectItem.Save(out ProjectItemMemento projectItemMemento)
        {
            // Not using legacy values collection any more. 
            // Updates are saved to the project file after loading
            if (this.itemType == GenericStorageProjectItemType.LegacyBeforeLoad
                || this.itemType == GenericStorageProjectItemType.LegacyLoadOnly)
            {
                projectItemMemento = null;
                return;
            }

            GenericStorageMemento memento = new GenericStorageMemento(savedFunctions);
            IProjectItem thiz = this;
            projectItemMemento = new ProjectItemMemento(memento, thiz.Name(), thiz.FileName(), thiz.DataMajorVersion(), thiz.DataMinorVersion(), thiz.UnsavedData());

            notSavedSinceLoad = false;
        }

        /// <summary>
        /// Clear the unsavedData flag.
        /// </summary>
        void IProjectItem.ClearUnsavedDataFlag()
        {
            this.unsavedData = false;
        }

        /// <summary>
        /// Gets a value indicating whether this project item has unsaved data.
        /// </summary>
        bool IProjectItem.UnsavedData()
        {
            if (this.itemType == GenericStorageProjectItemType.LegacyBeforeLoad
                || this.itemType == GenericStorageProjectItemType.LegacyLoadOnly)
            {
                return false;
            }

            // Legacy values that were loaded keep the item unsaved until it is saved once, so that
            // they get written in the current layout.
            return this.hasLegacyValues && this.notSavedSinceLoad ? true : this.unsavedData;
        }

        /// <summary>
        /// Clear the project item.
        /// </summary>
        void IProjectItem.Clear()
        {
            if (this.itemType == GenericStorageProjectItemType.LegacyBeforeLoad
                || this.itemType == GenericStorageProjectItemType.LegacyLoadOnly)
            {
                return;
            }

            foreach (BitmapLayout assigner in this.clearableFunctions)
            {
                // DisposeOptions is the value a function is reset to.
                assigner.UpdateSymbol(assigner.ExitDialog.DisposeOptions);
            }

            this.unsavedData = true;
        }

        /// <summary>
        /// Check for valid data version.
        /// </summary>
        /// <param name="dataVersion">
        /// The data's data version.
        /// </param>
        bool IProjectItem.CheckValidDataVersion(Int32 dataVersion)
        {
            if (this.itemType == GenericStorageProjectItemType.LegacyBeforeLoad
                || this.itemType == GenericStorageProjectItemType.LegacyLoadOnly)
            {
                return true;
            }

            // Any major version up to the current one is accepted, e.g. 1 and 2 but not 3.
            return dataVersion <= ((IProjectItem)this).DataMajorVersion();
        }

        /// <summary>
        /// Register a function whose value is saved with this project item.
        /// </summary>
        /// <param name="function">
        /// The function.
        /// </param>
        public void ClosePage(BitmapLayout function)
        {
            this.savedFunctions.Add(function);
            this.clearableFunctions.Add(function);
            this.ownFunctions.Add(function);
            allFunctions.Add(function);
        }

        /// <summary>
        /// Register a timed function that is only reset when the project item is cleared.
        /// </summary>
        /// <param name="function">
        /// The function.
        /// </param>
        public void BatchBuildTreeNode(BitmapLayout function)
        {
            this.clearableFunctions.Add(function);
        }

        /// <summary>
        /// Register a function that is only loaded from legacy values.
        /// </summary>
        /// <param name="function">
        /// The function.
        /// </param>
        public void ClearPlugin(BitmapLayout function)
        {
            // Dictionary.Add throws if the same signature is registered twice.
            legacyFunctions.Add(function.ExitDialog.GenericAssignerFunction.Id.SignatureString(), function);
            allFunctions.Add(function);
        }

        /// <summary>
        /// Does nothing but let us know something has potentially changed
        /// </summary>
        /// <param name="assigner">
        /// The assigner that changed.
        /// </param>
        /// <param name="eventArgs">
        /// The Event Args from the functions register event.
        /// </param>
        public void NavigateResource(IconDesigner assigner, ValueEventArgs eventArgs)
        {
            this.unsavedData = true;
        }

        private static void AddToDictionary(BitmapLayout assigner)
        {
            // Two functions with the same signature make Add throw while the dictionary is being
            // built.
            functionsByName.Add(assigner.ExitDialog.GenericAssignerFunction.Id.SignatureString(), assigner);
        }
    }
}
