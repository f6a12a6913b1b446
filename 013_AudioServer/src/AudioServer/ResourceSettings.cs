using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using ProtoBuf;
using ProtoBuf.Meta;
using PRIRORA.AudioServer.CueAutomation;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.Diagnostics;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    /// <summary>
    /// This class manages the Cues collection project item. The Cues collection project item manages a list of Cue data
    /// and also manages MemorySettings. Every time a Cue is Added or Removed
    /// AddChildProjectItem/RemoveChildProjectItem should be called and in turn create or remove a cue project item.
    /// </summary>
    class ResourceSettings : IProjectItem
    {
        private bool unsavedData;
        /// <summary>
        /// Filled in step with pendingCueIds: each slot holds the memento for the ID at the same
        /// index, and stays null until that child loads.
        /// </summary>
        private List<PRIRORA.AudioServer.CueAutomation.CueProjectMemento> pendingMementos;
        /// <summary>
        /// Child items keyed by cue ID. Every access takes a lock on this dictionary, because the
        /// wait loop reads it while items are removed.
        /// </summary>
        private readonly Dictionary<int, MemorySettings> projects = new Dictionary<int, MemorySettings>();
        private List<int> pendingCueIds;
        private List<PRIRORA.AudioServer.CueAutomation.Cue> cues;

        /// <summary>
        /// This property, marks the Cues collection as being edited.
        /// </summary>
        public bool HideTemplate
        {
            get { return unsavedData; }
            set
            {
                unsavedData = value;
                managerList.TraceEvent(TraceEventType.Verbose, 0, "NeedToSave: Need to save set to {0}", unsavedData);
            }
        }

        /// <summary>
        /// Adds a new child item to the project item tree.
        /// </summary>
        /// <param name="nameToken">Unique ID to identify the project item in the tree.</param>
        public void EnableView(int nameToken)
        {
            managerList.TraceEvent(TraceEventType.Information, 0, "AddChildProjectItem: Add item for unique ID {0}", nameToken);

            try
            {
                var memory = new MemorySettings(this, nameToken);

                lock (projects)
                {
                    // Add throws on a duplicate ID; the catch below logs it and rethrows only if
                    // unhandled exceptions end the process.
                    projects.Add(nameToken, memory);
                }

                // Registered with the project outside the lock, after the entry exists, so the
                // child's Load can already find its slot.
                Singleton<Project>.Instance.Client.RequestAddIndexedProjectItem(memory);

                HideTemplate = true;
            }
            catch (Exception exception)
            {
                managerList.TraceEvent(TraceEventType.Error, 0, "AddChildProjectItem: Failed to add child project item with unique ID {0} because: {1}", nameToken, exception);

                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Removes a child project item from the project item tree.
        /// </summary>
        /// <param name="nameToken">Unique ID to identify the project item that was in the tree.</param>
        public void SearchDeployment(int nameToken)
        {
            managerList.TraceEvent(TraceEventType.Information, 0, "RemoveChildProjectItem: Remove item for unique ID {0}", nameToken);

            MemorySettings reflectList;

            lock (projects)
            {
                // The lookup and the removal use separate locks so the project call is not made
                // while holding the dictionary lock.
                projects.TryGetValue(nameToken, out reflectList);
            }

            if (reflectList != null)
            {
                Singleton<Project>.Instance.Client.RequestRemoveIndexedProjectItem(reflectList);

                lock (projects)
                {
                    projects.Remove(nameToken);
                }
            }

            else
            {
                managerList.TraceEvent(TraceEventType.Error, 0, "RemoveChildProjectItem: Failed to find item for unique ID {0}", nameToken);
            }

            // Marks the collection modified even when no item was found for the ID.
            HideTemplate = true;
        }

        /// <summary>
        /// Set need to save on child project item with the specified unique ID.
        /// </summary>
        /// <param name="nameToken">Unique ID of the Cue</param>
        public void BatchBuildRegistry(int nameToken)
        {
            lock (projects)
            {
                MemorySettings child;

                if (projects.TryGetValue(nameToken, out child))
                {
                    child.HideTemplate = true;
                    managerList.TraceEvent(TraceEventType.Verbose, 0, "SetNeedToSaveOnChildProjectItem: Need to save set.");
                }

                else
                {
                    // Failed to mark a Cue as 'modified' as it's modified state was not found
                    managerList.TraceEvent(TraceEventType.Error, 0, "SetNeedToSaveOnChildProjectItem: Failed find item for unique ID {0}", nameToken);
                }
            }
        }

        /// <summary>
        /// Builds the same kind of model as the cue item, but with ConfigToken under tag 101.
        /// </summary>
        public RuntimeTypeModel DisableNode()
        {
            RuntimeTypeModel model = TypeModel.Create();
            model[typeof(ProjectMemento)].AddSubType(101, typeof(ConfigToken));

            CueManager.AddSpecialTypesToModel(model);

            return model;
        }

        /// <summary>
        /// Stored form of the collection: the ordered list of cue IDs.
        /// </summary>
        [ProtoContract]
        private class ConfigToken : ProjectMemento
        {
            [ProtoMember(1)]
            private List<int> keywords;

            public ConfigToken() { }

            public ConfigToken(List<int> nameToken) { keywords = nameToken; }

            public List<int> ProcessStore { get { return keywords; } }
        }

        #region IProjectItem Members

        /// <summary>
        /// Query the name of the child project item.
        /// </summary>
        public string Name()
        {
            return "Cue#";
        }

        /// <summary>
        /// Query the file name.
        /// </summary>
        public string FileName()
        {
            return "Cue#";
        }

        // initial version numbers
        /// <summary>
        /// Major version number for the child project item.
        /// </summary>
        /// <returns>The version number.</returns>
        public int DataMajorVersion()
        {
            return 1;
        }

        /// <summary>
        /// Minor version number for the child project item.
        /// </summary>
        /// <returns>The version number.</returns>
        public int DataMinorVersion()
        {
            return 35;
        }

        /// <summary>
        /// Does the child project item have unsaved data.
        /// </summary>
        /// <returns>True if need to be saved.</returns>
        public bool UnsavedData()
        {
            // Called often.
            bool unsavedData = this.unsavedData;

            managerList.TraceEvent(TraceEventType.Verbose, 0, "UnsavedData: Returning {0}", unsavedData);

            return unsavedData;
        }

        /// <summary>
        /// Clear the unsaved data flag on the child project item.
        /// </summary>
        public void ClearUnsavedDataFlag()
        {
            managerList.TraceEvent(TraceEventType.Verbose, 0, "ClearUnsavedDataFlag: ClearUnsavedDataFlag Called");

            unsavedData = false;
        }

        /// <summary>
        /// Save the child project item.
        /// </summary>
        public void Save(out ProjectItemMemento itemMemento)
        {
            managerList.TraceEvent(TraceEventType.Information, 0, "Save: Beginning save of {0}...", Name());

            int tickCount = System.Environment.TickCount;

            // Saves only the IDs, in the order the cue manager returns them; each cue's own data
            // is saved by its own child item.
            var projectItemMemento = new ConfigToken(Singleton<CueManager>.Instance.InsertPlugin().Select(cue => cue.UniqueId).ToList());

            var tc = (IProjectItem)this;
            itemMemento = new ProjectItemMemento(
                projectItemMemento,
                tc.Name(),
                tc.FileName(),
                tc.DataMajorVersion(),
                tc.DataMinorVersion(),
                tc.UnsavedData());

            int channelPeer = System.Environment.TickCount;
            managerList.TraceEvent(TraceEventType.Information, 0, "Save: Saving {0} took {1}ms", Name(), channelPeer - tickCount);
        }

        /// <summary>
        /// Load the child project item.
        /// </summary>
        public void Load(ProjectItemMemento itemMemento)
        {
            managerList.TraceEvent(TraceEventType.Information, 0, "Load: Beginning load of {0}...", Name());

            int tickCount = System.Environment.TickCount;

            // The lists are reset, and the cue list is set to null, so a reload builds everything
            // again.
            pendingCueIds = new List<int>();

            // We haven't loaded Cue data yet
            pendingMementos = new List<PRIRORA.AudioServer.CueAutomation.CueProjectMemento>();

            cues = null;

            if (itemMemento != null)
            {
                var data = itemMemento.Memento as ConfigToken;

                if (data != null)
                {
                    if (data.ProcessStore != null)
                    {
                        pendingCueIds = data.ProcessStore;

                        // Adds one null placeholder per ID before creating the child, so a child
                        // that loads straight away can find its slot.
                        foreach (int current in pendingCueIds)
                        {
                            // For each known Cue
                            pendingMementos.Add(null);

                            // Create a child project item
                            EnableView(current);
                        }
                    }
                    else
                    {
                        // Indicate we didn't find the list of data we need to create to Project Items
                        managerList.TraceEvent(TraceEventType.Error, 0, "Load: The list of Cue IDs was missing.");
                    }
                }
                else
                {
                    managerList.TraceEvent(TraceEventType.Error, 0, "Load: No memento found!");
                }
            }
            else
            {
                // A null memento is an error here, unlike in the child item, which only logs a
                // warning.
                throw new System.NullReferenceException("Invalid memento data during Load()");
            }

            int channelPeer = System.Environment.TickCount;
            managerList.TraceEvent(TraceEventType.Information, 0, "Load: Loading {0} took {1}ms", Name(), channelPeer - tickCount);
        }

        /// <summary>
        /// Takes a Cue uniqueId/memento object ID mapping and inserts it into the Cue
        /// list. This is executed as a bridge while the child project items are co-ordinating their data.
        /// i.e. we can stall this for a while
        /// </summary>
        /// <param name="nameToken">UniqueID of Cue</param>
        /// <param name="reasonCount">Data contained in the project database</param>
        internal void InsertGroup(int nameToken, PRIRORA.AudioServer.CueAutomation.CueProjectMemento reasonCount)
        {
            // Find the placeholder for this child Project Item that will be used to add the data on return
            int index = -1;
            // Linear search; with duplicate IDs only the first slot ever gets filled.
            for (int idx = 0; idx < pendingCueIds.Count; ++idx)
            {
                if (pendingCueIds[idx] == nameToken)
                {
                    index = idx;
                    break;
                }
            }

            // Did we find the placeholder?
            if (index != -1)
            {
                // Store the 'hydration' data near the child Project Item placeholder
                pendingMementos[index] = reasonCount;
            }

            else
            {
                // Woops! This isn't due to missing project item data... we should always know about a Cue
                managerList.TraceEvent(TraceEventType.Error, 0, "InjectCueMemento: Failed to find index for Cue with unique ID {0}", nameToken);
            }
        }

        /// <summary>
        /// QUERY EVENT: Queries the list of all Cues.
        /// </summary>
        public List<PRIRORA.AudioServer.CueAutomation.Cue> NavigateDockingPane()
        {
            // Check the project data has been received yet
            if (cues == null && (pendingMementos == null || pendingMementos.FindAll(nameToken => nameToken != null).Count == 0))
            {
                // Indicate something is wrong with the state of the project
                managerList.TraceEvent(TraceEventType.Error, 0, "Cues: No Cues loaded!");
                // Null (not an empty list) is returned until at least one cue's data has arrived.
                return null;
            }

            // Check the Cue list has been created yet
            if (cues == null)
            {
                // Built only once; later calls return the same list even if more data arrives
                // after that.
                cues = new List<PRIRORA.AudioServer.CueAutomation.Cue>();
                for (int idx = 0; idx < pendingMementos.Count; ++idx)
                {
                    if (pendingMementos[idx] != null)
                    {
                        var cue = new PRIRORA.AudioServer.CueAutomation.Cue(pendingMementos[idx]);
                        cues.Add(cue);

                        // Load the Cue and get rid of the memento data we're holding onto
                        pendingMementos[idx] = null;
                    }

                    else // <- Warn about the Cue missing data -> //

                    {
                        // A cue with no data is dropped and its child item removed, so the cue
                        // list can be shorter than the ID list.
                        SearchDeployment(pendingCueIds[idx]);

                        // Should have the data we need at this point
                        managerList.TraceEvent(TraceEventType.Error, 0, "Cues: Cue memento not found for unique ID {0}", pendingCueIds[idx]);
                    }
                }
            }

            return cues;
        }

        /// <summary>
        /// Called when the whole project is done loading.
        /// </summary>
        public void WaitForLoadCompletion()
        {
        }

        /// <summary>
        /// Waits a maximum amount of time for the project items collection to be emptied. This method will return if the collection hasn't been emptied in the specified timeout.
        /// </summary>
        /// <param name="nameToken">The maximum amount of time to wait for the project Items Collection to Be Empty.</param>
        public bool PrintReference(int nameToken)
        {
            // Timeout for warning about 'long' wait
            int startTime = System.Environment.TickCount;
            int stopTime = startTime;
            // Overall limit is one and a half times the timeout: 2000 gives 3000ms.
            int warningTimeoutMilliseconds = nameToken + nameToken / 2;

            // Get the number of cues currently known about
            int childCount, lastCount;

            lock (projects)
            {
                childCount = lastCount = projects.Count;
            }

            int lastReport = 0;

            dataCache.TraceEvent(TraceEventType.Information, 0,
                "Waiting for cue items to disperse. {0} items in dictionary:", childCount);

            dataCache.TraceEvent(TraceEventType.Information, 0, String.Format("Start time: {0}, timeout: {1}, Max timeout {2}", startTime, nameToken, warningTimeoutMilliseconds));

            // Ends when the dictionary is empty or the overall limit passes; the limit is measured
            // from stopTime, which never moves.
            while (childCount > 0 && System.Environment.TickCount - stopTime < warningTimeoutMilliseconds)
            {
                // Item keys are logged at most once a second, and only when verbose tracing is on.
                if (System.Environment.TickCount - lastReport > 1000)
                {
                    lastReport = System.Environment.TickCount;

                    if (managerList.Switch.ShouldTrace(TraceEventType.Verbose))
                    {
                        managerList.TraceEvent(TraceEventType.Verbose, 0,
                            "Waiting for cue items to disperse. {0} items in dictionary:",
                            childCount);

                        lock (projects)
                        {
                            foreach (KeyValuePair<int, MemorySettings> currentEntry in projects)
                            {
                                managerList.TraceEvent(TraceEventType.Verbose, 0, "    Key {0}", currentEntry.Key);
                            }
                        }
                    }
                }

                // This sleep is here to thottle the child project item from responding to events
                // This would potentially prevent the GUI from responding for WARNING length
                Thread.Sleep(20);

                lock (projects)
                {
                    childCount = projects.Count;
                }

                // Test for projects being deleted as the list is flushed
                if ((childCount > 0) && (childCount <= lastCount))
                {
                    // Test whether a timeout has been experienced waiting for a single cue to disperse
                    if (System.Environment.TickCount - startTime >= nameToken)
                    {
                        dataCache.TraceEvent(TraceEventType.Information, 0, String.Format("Waiting for cue items to disperse is taking a long time. Current time: {0} - Time taken so far is {1}ms last counts were then: {2} now: {3}, resetting timer", System.Environment.TickCount, System.Environment.TickCount - stopTime, lastCount, childCount));

                        // reset the watchdog so that we don't spam the output
                        startTime += nameToken / 2;

                        dataCache.TraceEvent(TraceEventType.Error, 0, "***************************************************************************");
                        dataCache.TraceEvent(TraceEventType.Error, 0, "** Cues not yet dispersed so taking stack trace for diagnostic purposes  **");
                        dataCache.TraceEvent(TraceEventType.Error, 0, "***************************************************************************");

                        ListThreads.ShowStackdump();

                        dataCache.TraceEvent(TraceEventType.Error, 0, "***************************************************************************");
                        dataCache.TraceEvent(TraceEventType.Error, 0, "** End of diagnostic stack trace                                         **");
                        dataCache.TraceEvent(TraceEventType.Error, 0, "***************************************************************************");
                    }

                    // update lastCount, as we may die before re-entering the test now.
                    lastCount = childCount;
                }
            }

            dataCache.TraceEvent(TraceEventType.Information, 0, String.Format("WaitForProjectItemsCollectionToBeEmpty: took {0}ms", System.Environment.TickCount - stopTime));

            // True only if every child item was removed before the limit.
            return childCount == 0;
        }

        /// <summary>
        /// Clear the child project item.
        /// </summary>
        public void Clear()
        {
            managerList.TraceEvent(TraceEventType.Information, 0, "Clear: Clear {0}", Name());
        }

        void IProjectItem.SafeShutdown()
        {
        }

        void IProjectItem.WaitForSafeShutdownCompletion()
        {
        }

        bool IProjectItem.CheckValidDataVersion(int projectItemMajorVersion)
        {
            return projectItemMajorVersion <= ((IProjectItem)this).DataMajorVersion();
        }

        #endregion // IProjectItem Members

        public MementoSerializationScheme EditPackage(int projectItemMajorVersion)
        {
            // Stored in the protocol format whatever the major version.
            return MementoSerializationScheme.ProtocolBuffers;
        }

        private static readonly SeverityTraceSource managerList = new SeverityTraceSource("CuesParentProjectItem", SourceLevels.Warning);
        private static readonly SeverityTraceSource dataCache = new SeverityTraceSource("CuesParentProjectItem(info)", SourceLevels.Information);
        private const int queryPosition = 1;
    }
}
