using System;
using System.Diagnostics;
using System.Linq;
using ProtoBuf;
using ProtoBuf.Meta;
using PRIRORA.AudioServer.CueAutomation;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    /// <summary>
    /// This class stores the project data for a Cue and handles the saving,
    /// loading and error checking for it's project items.
    /// </summary>
    class MemorySettings : IProjectItem
    {
        private static readonly SeverityTraceSource managerList = new SeverityTraceSource("CueProjectItem");

        bool IProjectItem.CheckValidDataVersion(int projectItemMajorVersion)
        {
            // Accepts data from this major version or older; a newer major version is rejected.
            return projectItemMajorVersion <= ((IProjectItem)this).DataMajorVersion();
        }

        /// <summary>
        /// Builds a protobuf model in which the project memento base type can hold a DiskToken
        /// under tag 101, plus the cue manager's own types.
        /// </summary>
        public static RuntimeTypeModel DisableNode()
        {
            RuntimeTypeModel model = TypeModel.Create();
            model[typeof(ProjectMemento)].AddSubType(101, typeof(DiskToken));
            CueManager.AddSpecialTypesToModel(model);
            return model;
        }

        /// <summary>
        /// Stored form of one cue: its unique ID and its cue memento. The protobuf tags must stay
        /// fixed to read saved projects.
        /// </summary>
        [ProtoContract]
        public class DiskToken : ProjectMemento
        {
            [ProtoMember(1)]
            int copyProject;

            [ProtoMember(2)]
            PRIRORA.AudioServer.CueAutomation.CueProjectMemento printVector;

            public DiskToken() { }

            public DiskToken(int nameToken, PRIRORA.AudioServer.CueAutomation.CueProjectMemento reasonCount) { copyProject = nameToken; printVector = reasonCount; }

            public int CopyProject { get { return copyProject; } }

            public PRIRORA.AudioServer.CueAutomation.CueProjectMemento PrintVector { get { return printVector; } }
        }

        #region IProjectItem Members

        /// <summary>
        /// Returns the name of the child project item, to be shown in the project tree.
        /// </summary>
        public string Name()
        {
            // The name is built from the cue ID, so two items with the same ID share a name and
            // file name.
            return "Cue#" + currentUrl;
        }

        /// <summary>
        /// The file name of the project item.
        /// </summary>
        /// <returns></returns>
        public string FileName()
        {
            return "Cue#" + currentUrl;
        }

        // initial version numbers
        public int DataMajorVersion()
        {
            return 1;
        }

        public int DataMinorVersion()
        {
            return 35;
        }

        /// <summary>
        /// Returns true if the project item has unsaved data in it.
        /// </summary>
        /// <returns></returns>
        public bool UnsavedData()
        {
            bool unsavedData = this.unsavedData;

            managerList.TraceEvent(TraceEventType.Verbose, 0, "UnsavedData: Returning {0}", unsavedData);

            return unsavedData;
        }

        /// <summary>
        /// Called after the project item has been saved, to indicate to the framework that
        /// the data no longer needs saving.
        /// </summary>
        public void ClearUnsavedDataFlag()
        {
            managerList.TraceEvent(TraceEventType.Information, 0, "ClearUnsavedDataFlag Called");

            unsavedData = false;
        }

        /// <summary>
        /// Save the project item.
        /// </summary>
        public void Save(out ProjectItemMemento itemMemento)
        {
            managerList.TraceEvent(TraceEventType.Information, 0, "Save: Beginning save of {0}...", Name());

            int tickCount = System.Environment.TickCount;

            // The cue is looked up on save rather than held, so a cue removed since loading saves
            // with a null memento.
            PRIRORA.AudioServer.CueAutomation.Cue foundCue = Singleton<CueManager>.Instance.FindCueByUniqueId(currentUrl);
            PRIRORA.AudioServer.CueAutomation.CueProjectMemento memento = null;

            if (foundCue != null)
            {
                // Save the Cue data, tagged with the project version
                memento = foundCue.ProjectMemento(35);
            }

            else // <- Warn we couldn't prepare data -> //

            {
                // Failed to find Cue data with that ID
                managerList.TraceEvent(TraceEventType.Error, 0, "Save: Failed to find Cue with unique ID {0}", currentUrl);
            }

            // Always written, even when the cue was not found, so the item still keeps its ID.
            var projectItemMemento = new DiskToken(currentUrl, memento);

            var tc = (IProjectItem)this;
            itemMemento = new ProjectItemMemento(
                projectItemMemento,
                tc.Name(),
                tc.FileName(),
                tc.DataMajorVersion(),
                tc.DataMinorVersion(),
                tc.UnsavedData());

            int channelPeer = System.Environment.TickCount;
            // TickCount is signed and wraps; the subtraction still gives the right elapsed time
            // across a wrap.
            managerList.TraceEvent(TraceEventType.Information, 0, "Save: Saving {0} took {1}ms", Name(), channelPeer - tickCount);
        }

        /// <summary>
        /// Load the project item.
        /// </summary>
        public void Load(ProjectItemMemento itemMemento)
        {
            managerList.TraceEvent(TraceEventType.Information, 0, "Load: Beginning load of {0}...", Name());

            int tickCount = System.Environment.TickCount;

            if (itemMemento != null)
            {
                var data = itemMemento.Memento as DiskToken;

                if (data != null)
                {
                    // Hands the cue data to the parent collection, which puts it in the slot made
                    // for this ID in its Load.
                    childData.InsertGroup(data.CopyProject, data.PrintVector);
                }

                else
                {
                    // Failed to find the stored memento we are meant to hydrate the Cue data from
                    managerList.TraceEvent(TraceEventType.Error, 0, "No Cue memento found!");
                }
            }

            else
            {
                // Deal with not finding project data correctly
                managerList.TraceEvent(TraceEventType.Warning, 0, "Load: No data to load.");
            }

            int channelPeer = System.Environment.TickCount;
            managerList.TraceEvent(TraceEventType.Information, 0, "Load: Loading {0} took {1}ms", Name(), channelPeer - tickCount);
        }

        /// <summary>
        /// Called after Load(), once the framework knows the entire project has loaded.
        /// </summary>
        public void WaitForLoadCompletion()
        {
        }

        /// <summary>
        /// Clear/reset the child project item.
        /// </summary>
        public void Clear()
        {
            managerList.TraceEvent(TraceEventType.Information, 0, "Clear {0}", Name());
        }

        void IProjectItem.SafeShutdown()
        {
        }

        void IProjectItem.WaitForSafeShutdownCompletion()
        {
        }

        #endregion // IProjectItem Members

        private bool unsavedData; // Has the Cue project item been modified since it has been loaded or saved?
        /// <summary>
        /// Unique ID of the cue this item stores; it is used in the name and file name.
        /// </summary>
        private readonly int currentUrl; // The Cue Data
        const int queryPosition = 1;
        ResourceSettings childData;

        public MemorySettings(ResourceSettings nameToken, int reasonCount)
        {
            // Parent collection that receives the cue data on Load.
            childData = nameToken;
            currentUrl = reasonCount;
        }

        /// <summary>
        /// This property, marks the cue as being edited.
        /// </summary>
        public bool HideTemplate
        {
            get { return unsavedData; }
            set
            {
                unsavedData = value;
                managerList.TraceEvent(TraceEventType.Verbose, 0, "Need to save set to {0}", unsavedData);
            }
        }
    }
}
