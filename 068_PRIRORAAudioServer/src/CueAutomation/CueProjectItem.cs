/*
 * Persists the cue list as a parent project item plus one child project item per cue. On save, the
 * parent stores only the ordered list of cue unique IDs taken from CueManager, and each child
 * stores its own cue's memento, fetched by ID. On load, the parent's Load must run first: it
 * resets its buffers, records the IDs with an empty slot for each, and creates and registers a
 * child per ID. Each child's Load then pushes its cue memento into the matching slot through
 * InjectCueMemento, and Cues() later turns the filled slots into Cue objects. NeedToSave flags on
 * both kinds of item report unsaved changes to the project.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.UtilsLib;
using PRIRORA.ProjectLib.Interfaces;
using PRIRORA.NetworkTypes;
using PRIRORA.AudioServer.CueAutomation;
using PRIRORA.Diagnostics;
using ProtoBuf.Meta;
using System.IO;
using System.Diagnostics;
using System.Threading;
using PRIRORA.Severity;
using ProtoBuf;

namespace PRIRORA.AudioServer.CueAutomation
{
    /// <summary>
    /// Project item for a single cue. It keeps no cue data of its own: Save reads the cue from
    /// CueManager by ID, and Load hands the stored memento to the parent that created it.
    /// </summary>
    class CueProjectItem : IProjectItem
    {
        static readonly SeverityTraceSource s_trace = new SeverityTraceSource("CueProjectItem");

        /// <summary>
        /// Set to true by the parent's SetNeedToSaveOnChildProjectItem, and cleared by
        /// ClearUnsavedDataFlag, which writes the field directly and so skips the verbose trace in
        /// the property setter.
        /// </summary>
        bool m_needToSave;

        CuesParentProjectItem m_cuesParentProjectItem;
        /// <summary>
        /// Key of this child in the parent's dictionary, and the source of its item name; fixed for
        /// the child's lifetime.
        /// </summary>
        readonly int m_cueUniqueId;
                
        public CueProjectItem(CuesParentProjectItem cuesParentProjectItem, int uniqueId)
        {
            this.m_cuesParentProjectItem = cuesParentProjectItem;
            this.m_cueUniqueId = uniqueId;
        }

        public bool NeedToSave
        {
            get { return m_needToSave; }
            set
            {
                m_needToSave = value;
                s_trace.TraceVerbose("Need to save set to {0}", m_needToSave);
            }
        }

        #region Serialization Schemes

        /// <summary>
        /// Builds a fresh type model in which ProtoMember subtype tag 101 of ProjectMemento decodes
        /// as CueAndIdProjectMemento; the parent's model also uses tag 101 for its own memento,
        /// which works only because each call creates its own separate model.
        /// </summary>
        public static RuntimeTypeModel MakeModel()
        {
            var rtm = RuntimeTypeModel.Create();

            // Register the CueAndIdProjectMemento as a sub-type of ProjectMemento.

            rtm[typeof(ProjectMemento)].AddSubType(101, typeof(CueAndIdProjectMemento));
            CueManager.AddSpecialTypesToModel(rtm);
            return rtm;
        }
        
        /// <summary>
        /// Wire form of one child: the cue ID under field 1 and the cue's memento under field 2;
        /// changing these numbers would stop existing saved data from decoding into the right
        /// fields.
        /// </summary>
        [ProtoContract]
        public class CueAndIdProjectMemento : ProjectMemento
        {
            [ProtoMember(1)]
            int m_uniqueId;

            [ProtoMember(2)]
            CueProjectMemento m_cueProjectMemento;

            /// <summary>
            /// Parameterless constructor needed so the protobuf deserializer can create the object
            /// before filling its fields.
            /// </summary>
            public CueAndIdProjectMemento()
                : base()
            {
            }

            public CueAndIdProjectMemento(int uniqueId, CueProjectMemento memento)
            {
                this.m_uniqueId = uniqueId;
                this.m_cueProjectMemento = memento;
            }

            public int UniqueId
            {
                get { return m_uniqueId; }
            }

            public CueProjectMemento CueMemento
            {
                get { return m_cueProjectMemento; }
            }
        }

        #endregion

        #region IProjectItem Members

        public string Name()
        {
            // Name and FileName return the same text, for example ID 7 gives "Cue#7", so two
            // children with the same ID would collide.
            return "Cue#" + m_cueUniqueId.ToString();
        }

        public string FileName()
        {
            return "Cue#" + m_cueUniqueId.ToString();
        }


        /// <summary>
        /// Compared against incoming major versions in CheckValidDataVersion; data with a higher
        /// major version is rejected.
        /// </summary>
        const int CurrentMajorVersion = 1;

        public int DataMajorVersion()
        {
            return CurrentMajorVersion;
        }

        public int DataMinorVersion()
        {
            // Also passed to cue.ProjectMemento during Save, so the cue writes its memento for
            // this minor version; the parent reports the same value.
            return 36;
        }

        /// <summary>
        /// The value is also copied into the ProjectItemMemento built by Save; Save itself does not
        /// clear the flag.
        /// </summary>
        public bool UnsavedData()
        {
            bool unsavedData = NeedToSave;
            s_trace.TraceVerbose("UnsavedData: Returning {0}", unsavedData);
            return unsavedData;
        }

        public void ClearUnsavedDataFlag()
        {
            s_trace.TraceInformation("ClearUnsavedDataFlag Called");
            m_needToSave = false;
        }

        /// <summary>
        /// Still produces a memento when the cue cannot be found, but with a null cue memento; on
        /// load that null is injected into the parent's slot, and Cues() then treats the cue as
        /// missing and removes this child.
        /// </summary>
        public void Save(out ProjectItemMemento itemMemento)
        {
            s_trace.TraceInformation("Save: Beginning save of {0}...", this.Name());
            // TickCount differences are taken in wrapping int arithmetic, so the elapsed time
            // stays correct across a counter wrap for spans under about 24 days.
            int startTime = Environment.TickCount;

            Cue cue = CueManager.TheCueManager.FindCueByUniqueId(m_cueUniqueId);
            CueProjectMemento cueProjectMemento = null;

            if (cue != null)
            {
                cueProjectMemento = cue.ProjectMemento(DataMinorVersion());
            }
            else
            {
                s_trace.TraceError("Save: Failed to find Cue with unique ID {0}", m_cueUniqueId);
            }

            ProjectMemento projectMemento = new CueAndIdProjectMemento(m_cueUniqueId, cueProjectMemento);
            IProjectItem ipi = this;
            itemMemento = new ProjectItemMemento(projectMemento, ipi.Name(), ipi.FileName(), ipi.DataMajorVersion(),
                ipi.DataMinorVersion(), ipi.UnsavedData());

            int endTime = Environment.TickCount;
            s_trace.TraceInformation("Save: Saving {0} took {1}ms", this.Name(), endTime - startTime);
        }

        /// <summary>
        /// Depends on the parent's Load having already recorded this ID; if the parent's ID list is
        /// still null, InjectCueMemento fails on it, and an ID the parent does not know is only
        /// logged.
        /// </summary>
        public void Load(ProjectItemMemento itemMemento)
        {
            s_trace.TraceInformation("Load: Beginning load of {0}...", this.Name());
            int startTime = Environment.TickCount;

            if (itemMemento != null)
            {
                // A memento of another type gives null here and is only logged, so the parent's
                // slot for this ID stays empty.
                CueAndIdProjectMemento projectMemento = itemMemento.Memento as CueAndIdProjectMemento;

                if (projectMemento != null)
                {
                    this.m_cuesParentProjectItem.InjectCueMemento(projectMemento.UniqueId, projectMemento.CueMemento);
                }
                else
                {
                    s_trace.TraceError("No Cue memento found!");
                }
            }
            else
            {
                s_trace.TraceWarning("Load: No data to load.");
            }

            int endTime = Environment.TickCount;
            s_trace.TraceInformation("Load: Loading {0} took {1}ms", this.Name(), endTime - startTime);
        }

        /// <summary>
        /// Empty because Load finishes its work before returning; Cue objects are built later, when
        /// the parent's Cues() is called.
        /// </summary>
        public void WaitForLoadCompletion()
        {
            
        }

        public void Clear()
        {
            s_trace.TraceInformation("Clear {0}", this.Name());
        }

        void IProjectItem.SafeShutdown()
        {
        }

        void IProjectItem.WaitForSafeShutdownCompletion()
        {
        }

        #endregion

        #region IProjectItem Members


        bool IProjectItem.CheckValidDataVersion(int dataMajorVer)
        {
            // Accepts any major version up to the current one, for example 0 or 1 pass and 2
            // fails; minor versions are not checked.
            return dataMajorVer <= this.DataMajorVersion();
        }

        #endregion
    }

    /// <summary>
    /// Parent project item that owns one CueProjectItem per cue ID, saves the ID order, and buffers
    /// incoming child mementos until Cues() builds the loaded cue list.
    /// </summary>
    class CuesParentProjectItem : IProjectItem
    {
        static readonly SeverityTraceSource s_trace = new SeverityTraceSource("CuesParentProjectItem", SourceLevels.Warning);
        static readonly SeverityTraceSource s_infoTrace = new SeverityTraceSource("CuesParentProjectItem(info)", SourceLevels.Information);


        /// <summary>
        /// Holds only the ordered ID list; the position of each ID becomes the slot index that its
        /// child's memento fills on load.
        /// </summary>
        [ProtoContract]
        class CuesParentProjectMemento : ProjectMemento
        {
            [ProtoMember(1)]
            List<int> m_cueIdList;

            public CuesParentProjectMemento()
                : base()
            {
            }

            public CuesParentProjectMemento(List<int> cueIdList)
            {
                m_cueIdList = cueIdList;
            }

            public List<int> CueIdList
            {
                get { return m_cueIdList; }
            }
        }

        public CuesParentProjectItem()
        {
        }

        /// <summary>
        /// Child items keyed by cue ID; every access takes a lock on this dictionary, and
        /// WaitForProjectItemsCollectionToBeEmpty watches its count fall to zero.
        /// </summary>
        readonly Dictionary<int, CueProjectItem> m_cueProjectItems = new Dictionary<int, CueProjectItem>();
        
        #region Used by CueManager to update Project state

        /// <summary>
        /// Adds the child to the dictionary before registering it with the project client. A
        /// duplicate ID makes Dictionary.Add throw, and the exception is logged and rethrown only
        /// when ProcessUtil.UnhandledExceptionsTerminateProcess is set; either way NeedToSave is
        /// then left unchanged.
        /// </summary>
        public void AddChildProjectItem(int uniqueId)
        {
            s_trace.TraceInformation("AddChildProjectItem: Add item for unique ID {0}", uniqueId);

            try
            {
                var childItem = new CueProjectItem(this, uniqueId);

                lock (m_cueProjectItems)
                {
                    this.m_cueProjectItems.Add(uniqueId, childItem);
                }

                ProjectLib.Interfaces.ProjectHolder.Instance.TheClient.RequestAddIndexedProjectItem(childItem);
                NeedToSave = true;
            }
            catch (Exception ex)
            {
                s_trace.TraceError("AddChildProjectItem: Failed to add child project item with unique ID {0} because: {1}",
                    uniqueId, ex);

                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Looks up and removes the child in two separate lock sections, so the project client
        /// request runs without holding the lock; NeedToSave becomes true even when the ID was not
        /// found.
        /// </summary>
        public void RemoveChildProjectItem(int uniqueId)
        {
            s_trace.TraceInformation("RemoveChildProjectItem: Remove item for unique ID {0}", uniqueId);

            CueProjectItem childItem;

            lock (m_cueProjectItems)
            {
                m_cueProjectItems.TryGetValue(uniqueId, out childItem);
            }

            if (childItem != null)
            {
                ProjectLib.Interfaces.ProjectHolder.Instance.TheClient.RequestRemoveIndexedProjectItem(childItem);

                lock (m_cueProjectItems)
                {
                    m_cueProjectItems.Remove(uniqueId);
                }
            }
            else
            {
                s_trace.TraceError("RemoveChildProjectItem: Failed to find item for unique ID {0}", uniqueId);
            }

            NeedToSave = true;
        }

        /// <summary>
        /// A child has changed and needs to be saved - set flags appropriately.
        /// </summary>
        public void SetNeedToSaveOnChildProjectItem(int uniqueId)
        {
            // The child's flag is set while the lock is held; an unknown ID only logs an error and
            // marks nothing.
            lock (m_cueProjectItems)
            {
                CueProjectItem childItem;

                if (m_cueProjectItems.TryGetValue(uniqueId, out childItem))
                {
                    childItem.NeedToSave = true;
                    s_trace.TraceVerbose("SetNeedToSaveOnChildProjectItem: Need to save set.");
                }
                else
                {
                    s_trace.TraceError("SetNeedToSaveOnChildProjectItem: Failed find item for unique ID {0}", uniqueId);
                }
            }
        }

        #endregion

        #region Project State Management

        const int CurrentMajorVersion = 1;

        bool m_needToSave;

        public bool NeedToSave
        {
            get { return m_needToSave; }
            set
            {
                m_needToSave = value;
                s_trace.TraceVerbose("NeedToSave: Need to save set to {0}", m_needToSave);
            }
        }

        /// <summary>
        /// Serialization scheme for cues schedule project type needs to reference cases where sub type is cue
        /// </summary>
        public RuntimeTypeModel MakeModel()
        {
            // Uses subtype tag 101 for CuesParentProjectMemento, the same number the child model
            // gives CueAndIdProjectMemento; each item decodes through its own model.
            var mdl = RuntimeTypeModel.Create();

            // Register the CuesParentProjectMemento as a sub-type of ProjectMemento.

            mdl[typeof(ProjectMemento)].AddSubType(101, typeof(CuesParentProjectMemento));
            CueManager.AddSpecialTypesToModel(mdl);
            return mdl;
        }

        #endregion

        #region IProjectItem Members

        public string Name()
        {
            return "Cue#";
        }

        public string FileName()
        {
            return "Cue#";
        }

        public int DataMajorVersion()
        {
            return CurrentMajorVersion;
        }

        public int DataMinorVersion()
        {
            return 36;
        }

        public bool UnsavedData()
        {
            bool unsavedData = NeedToSave;
            s_trace.TraceVerbose("UnsavedData: Returning {0}", unsavedData);
            return unsavedData;
        }

        public void ClearUnsavedDataFlag()
        {
            s_trace.TraceVerbose("ClearUnsavedDataFlag: ClearUnsavedDataFlag Called");
            m_needToSave = false;
        }

        /// <summary>
        /// IDs come from CueManager's cue list rather than from the child dictionary, so the saved
        /// order and membership follow CueManager at the moment of saving.
        /// </summary>
        public void Save(out ProjectItemMemento itemMemento)
        {
            s_trace.TraceInformation("Save: Beginning save of {0}...", this.Name());
            int startTime = Environment.TickCount;

            ProjectMemento projectMemento = new CuesParentProjectMemento(
                CueManager.TheCueManager.GetCueListCopy().Select(cue => cue.UniqueId).ToList()
                );
            

            IProjectItem ipi = this;
            itemMemento = new ProjectItemMemento(projectMemento, ipi.Name(), ipi.FileName(), ipi.DataMajorVersion(),
                ipi.DataMinorVersion(), ipi.UnsavedData());

            int endTime = Environment.TickCount;
            s_trace.TraceInformation("Save: Saving {0} took {1}ms", this.Name(), endTime - startTime);
        }


        /// <summary>
        /// The incoming memento list and incoming ID list are parallel: slot i of the mementos
        /// belongs to ID i. The loaded cue list stays null until Cues() builds it.
        /// </summary>
        List<CueProjectMemento> m_incomingCueMementoList;
        List<Cue> m_loadedCueList;
        List<int> m_incomingCueIdList;

        /// <summary>
        /// Resets all three buffers, so a second Load discards mementos injected since the previous
        /// one. A null memento throws, while a wrong memento type or a missing ID list is only
        /// logged and leaves the lists empty.
        /// </summary>
        public void Load(ProjectItemMemento itemMemento)
        {
            s_trace.TraceInformation("Load: Beginning load of {0}...", this.Name());
            int startTime = Environment.TickCount;

            m_incomingCueMementoList = new List<CueProjectMemento>();
            m_incomingCueIdList = new List<int>();
            m_loadedCueList = null;

            if (itemMemento != null)
            {
                CuesParentProjectMemento projectMemento = itemMemento.Memento as CuesParentProjectMemento;

                if (projectMemento != null)
                {
                    if (projectMemento.CueIdList != null)
                    {
                        // The memento's own list becomes the ID list, and each ID gets a null slot
                        // and a new child item; because AddChildProjectItem sets NeedToSave, the
                        // parent reports unsaved data right after loading.
                        m_incomingCueIdList = projectMemento.CueIdList;

                        foreach (var cueUniqueId in this.m_incomingCueIdList)
                        {
                            m_incomingCueMementoList.Add(null);
                            this.AddChildProjectItem(cueUniqueId);
                        }
                    }
                    else
                    {
                        s_trace.TraceError("Load: The list of Cue IDs was missing.");
                    }
                }
                else
                {
                    s_trace.TraceError("Load: No memento found!");
                }
            }
            else
            {
                throw new ArgumentNullException("itemMemento", "Invalid memento data during Load()");
            }

            int endTime = Environment.TickCount;
            s_trace.TraceInformation("Load: Loading {0} took {1}ms", this.Name(), endTime - startTime);
        }

        /// <summary>
        /// Finds the first slot whose ID matches, by linear search. With duplicate IDs only that
        /// first slot is filled; for example, with IDs [4, 9, 4], injecting 4 fills slot 0 and slot
        /// 2 stays null. An unknown ID is only logged.
        /// </summary>
        internal void InjectCueMemento(int uniqueId, CueProjectMemento cueProjectMemento)
        {
            int index = -1;

            for (int i = 0; i < this.m_incomingCueIdList.Count; i++)
            {
                if (this.m_incomingCueIdList[i] == uniqueId)
                {
                    index = i;
                    break;
                }
            }

            if (index != -1)
            {
                this.m_incomingCueMementoList[index] = cueProjectMemento;
            }
            else
            {
                s_trace.TraceError("InjectCueMemento: Failed to find index for Cue with unique ID {0}", uniqueId);
            }

        }

        /// <summary>
        /// Returns null if no list has been built yet and no slot holds a memento; in that case no
        /// children are removed.
        /// </summary>
        public List<Cue> Cues()
        {
            if (m_loadedCueList == null && (m_incomingCueMementoList == null || m_incomingCueMementoList.FindAll(p => p != null).Count == 0))
            {
                s_trace.TraceError("Cues: No Cues loaded!");
                return null;
            }

            // Built only on the first call, and later calls return the same list. For example,
            // with IDs [3, 5, 8] and mementos only for 3 and 8, it creates two cues in that order
            // and removes child 5. Each used slot is cleared, which is why the null check above is
            // guarded by the built list.
            if (m_loadedCueList == null)
            {
                m_loadedCueList = new List<Cue>();

                for (int i = 0; i < m_incomingCueMementoList.Count; i++)
                {
                    if (m_incomingCueMementoList[i] != null)
                    {
                        Cue cue = new Cue(m_incomingCueMementoList[i]);

                        m_loadedCueList.Add(cue);

                        // We no longer need this memento.
                        m_incomingCueMementoList[i] = null;
                    }
                    else
                    {
                        this.RemoveChildProjectItem(m_incomingCueIdList[i]);
                        s_trace.TraceError("Cues: Cue memento not found for unique ID {0}", m_incomingCueIdList[i]);
                    }
                }
            }

            return m_loadedCueList;
        }



        public void WaitForLoadCompletion()
        {
           
        }

        /// <summary>
        /// Polls the child count every 20 ms and returns true only if it reaches zero. The hard
        /// limit is 1.5 times timeoutMs, measured from finishTime, which is fixed at the call.
        /// startTime is a separate soft mark: once timeoutMs has passed since it while the count is
        /// non-zero and not rising, stacks are dumped and the mark moves forward by half the
        /// timeout. For example, with 2000 ms, the first dump comes at about 2000 ms and the loop
        /// ends by about 3000 ms.
        /// </summary>
        public bool WaitForProjectItemsCollectionToBeEmpty(int timeoutMs)
        {
            int finishTime = Environment.TickCount;
            int startTime = finishTime;
            int maxTimeoutMs = timeoutMs + (timeoutMs / 2);
            int thisCount, oldCount;
            int logMessageAt;
            lock (m_cueProjectItems) { thisCount = oldCount = m_cueProjectItems.Count; }
            // Starting at zero usually makes the first pass log at once, since TickCount is then
            // normally more than 1000 past it.
            logMessageAt = 0;
            s_infoTrace.TraceInformation("Waiting for cue items to disperse. {0} items in dictionary:", thisCount);
            s_infoTrace.TraceInformation(string.Format("Start time: {0}, timeout: {1}, Max timeout {2}", startTime, timeoutMs, maxTimeoutMs));

            while (thisCount > 0 && Environment.TickCount - finishTime < maxTimeoutMs)
            {
                // The per-key listing runs at most about once a second, and only when verbose
                // tracing is enabled for this source.
                if (Environment.TickCount - logMessageAt > 1000)
                {
                    logMessageAt = Environment.TickCount;
                    if (s_trace.Switch.ShouldTrace(TraceEventType.Verbose))
                    {
                        s_trace.TraceVerbose("Waiting for cue items to disperse. {0} items in dictionary:", thisCount);
                        lock (m_cueProjectItems)
                        {
                            foreach (var kv in m_cueProjectItems)
                            {
                                s_trace.TraceVerbose("    Key {0}", kv.Key);
                            }
                        }
                    }
                }

                Thread.Sleep(20);
                lock (m_cueProjectItems) { thisCount = m_cueProjectItems.Count; }

                // If the count rises, oldCount is not updated, so a later count counts as not
                // decreasing against the lower earlier value.
                if (thisCount > 0 && thisCount <= oldCount)
                {
                    if (Environment.TickCount - startTime >= timeoutMs)
                    {
                        // If we are getting to the end of the timeout, the number of items in the collection is not decreasing
                        // at all, and we have some cue items left in the collection, then log a diagnostic trace
                        // and reset the timeout to give time for logs to be obtained
                        //
                        s_infoTrace.TraceInformation(string.Format("Waiting for cue items to disperse is taking a long time. Current time: {0} - Time taken so far is {1}ms last counts were then: {2} now: {3}, resetting timer",
                            Environment.TickCount, Environment.TickCount - finishTime, oldCount, thisCount));

                        // reset time
                        startTime += timeoutMs / 2;

                        // show diagnostic trace
                        s_infoTrace.TraceError("***************************************************************************");
                        s_infoTrace.TraceError("** Cues not yet dispersed so taking stack trace for diagnostic purposes  **");
                        s_infoTrace.TraceError("***************************************************************************");
                        ListThreads.ShowStackdump();
                        s_infoTrace.TraceError("***************************************************************************");
                        s_infoTrace.TraceError("** End of diagnostic stack trace                                         **");
                        s_infoTrace.TraceError("***************************************************************************");
                    }

                    oldCount = thisCount;
                }
            }

            s_infoTrace.TraceInformation(string.Format("WaitForProjectItemsCollectionToBeEmpty: took {0}ms", Environment.TickCount - finishTime));
            // A count of zero means every child was removed within the time allowed; false means
            // the hard limit was reached first.
            return thisCount == 0;
        }

        public void Clear()
        {
            s_trace.TraceInformation("Clear: Clear {0}", this.Name());
        }

        void IProjectItem.SafeShutdown()
        {

        }

        void IProjectItem.WaitForSafeShutdownCompletion()
        {
        }



        #endregion

        #region IProjectItem Members


        bool IProjectItem.CheckValidDataVersion(int majorVersion)
        {
            // Same rule as the child's check: majors up to 1 pass, and higher ones are refused.
            return majorVersion <= this.DataMajorVersion();
        }


        /// <summary>
        /// Protobuf is chosen for every major version, so the version argument does not affect the
        /// result.
        /// </summary>
        public MementoSerializationScheme GetMementoSerializationSchemeFromVersion(int majorVersion)
        {
            return MementoSerializationScheme.ProtoBufSerialization;
        }

        #endregion
    }
}
