using System;
using System.Diagnostics;

using PRIRORA.AudioServer.Snapshots;
using PRIRORA.AudioServer.CueAutomation;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using ProtoBuf;
using ProtoBuf.Meta;
using PRIRORA.GenericFunctionLib;
using PRIRORA.TalbeVik;

namespace AudioServer
{
    /// <summary>
    /// Project item that saves the current console snapshot into the project file and, on load,
    /// passes the stored snapshot to the cue manager.
    /// </summary>
    internal class ActionSettings : IProjectItem
    {
        bool activeData = false;
        static readonly SeverityTraceSource managerList =
            new SeverityTraceSource("ProjectSnapshotProjectItem");

        public bool HideTemplate
        {
            get => activeData;
            set
            {
                activeData = value;
                managerList.TraceEvent(TraceEventType.Verbose, 0, 
                    "Need to save set to {0}",
                    activeData);
            }
        }

        /// <summary>
        /// Returned as the data major version; CheckValidDataVersion accepts any incoming major
        /// version up to and including this value.
        /// </summary>
        const int queryPosition = 1;

        /// <summary>
        /// Constructor
        /// </summary>
        public ActionSettings()
        {
        }

        /// <summary>
        /// Gets the type model for serialization
        /// </summary>
        /// <remarks>
        /// The types needs to be registered with the model.  Note that this
        /// only matters for protobuf serialization (RENSAVIA3).  For text
        /// serialization, the type model is ignored.
        /// </remarks>
        /// <returns>The type model which knows about all types used
        /// by the project item</returns>
        public RuntimeTypeModel DisableNode()
        {
            var typeModel = TypeModel.Create();
            // Registers DatabaseSet as a subtype of ProjectMemento with tag 101 so protobuf can
            // round-trip the derived type. Changing the tag would stop existing files from
            // deserialising as DatabaseSet.
            typeModel[typeof(ProjectMemento)].AddSubType(101, typeof(DatabaseSet));
            CueManager.AddSpecialTypesToModel(typeModel);
            return typeModel;
        }

        /// <summary>
        /// Gets a humanly usable name for this item
        /// </summary>
        /// <returns>The name for this item</returns>
        public string Name()
        {
            return "Project Snapshot";
        }

        /// <summary>
        /// Gets the name used for the file
        /// </summary>
        /// <returns>The name used by the file similar to
        /// the Name, but without spaces</returns>
        public string FileName()
        {
            return "ProjectSnapshot";
        }

        /// <summary>
        /// Gets the major version of the data supported by a call to Load
        /// </summary>
        /// <returns>The highest version this project item supports</returns>
        public int DataMajorVersion()
        {
            return queryPosition;
        }

        /// <summary>
        /// Gets the minor version of the data supported by a call to Load
        /// </summary>
        /// <returns>The highest version this project item supports</returns>
        public int DataMinorVersion()
        {
            // Also passed to the Tidy pass in Save, so the snapshot is tidied for the same minor
            // version that is written into the wrapper.
            return  35;
        }

        /// <summary>
        /// Checks if the project needs to be saved
        /// </summary>
        /// <returns>true if there is
        /// some data that has not been included in a call to Save</returns>
        public bool UnsavedData()
        {
            // Reads the same flag that HideTemplate sets, so each query is logged at verbose
            // level.
            var rv = HideTemplate;
            managerList.TraceEvent(TraceEventType.Verbose, 0, 
                "UnsavedData: Returning {0}", rv);
            return rv;
        }

        /// <summary>
        /// Clears the unsaved data flag for this item
        /// </summary>
        public void ClearUnsavedDataFlag()
        {
            managerList.TraceEvent(TraceEventType.Information, 0,
                "ClearUnsavedDataFlag Called");
            // Writes the field directly rather than going through HideTemplate, so clearing the
            // flag does not log the verbose "Need to save" message.
            activeData = false;
        }

        /// <summary>
        /// Saves from this project item.
        /// </summary>
        /// <remarks>
        /// The wrapper parameter is out - set it to the data
        /// you want stored in the file</remarks>
        /// <param name="wrapperMemento">return value that is stored in the file</param>
        public void Save(out ProjectItemMemento wrapperMemento)
        {
            managerList.TraceEvent(TraceEventType.Information, 0,
                "Save: Save of {0} beginning...", Name());
            // TickCount is in milliseconds and wraps, but the subtraction of two ints still gives
            // the right elapsed time across a single wrap. For example, int.MinValue + 5 minus
            // int.MaxValue - 5 gives 11 ms.
            var startTime = Environment.TickCount;            
            
            var snap = CueManager.Instance.StoreProjectSnapshot();

            // Tidies the snapshot in place before it is wrapped, so the stored copy is the tidied
            // one.
            snap.AllUpgradeDowngrade(UpgradeDowngrade.Downgrade, DataMinorVersion());

            var d = new DatabaseSet(snap);
            // Calls go through the interface so that explicitly implemented members also resolve.
            // The unsaved-data flag is captured as it is at this moment; Save itself never clears
            // it.
            var a = this as IProjectItem;
            wrapperMemento = new ProjectItemMemento(d, a.Name(),
                a.FileName(), a.DataMajorVersion(),
                a.DataMinorVersion(), a.UnsavedData());

            var saveDone = Environment.TickCount;
            managerList.TraceEvent(TraceEventType.Information, 0,
                "Save: Saving {0} took {1}ms", Name(), saveDone - startTime);            
        }

        /// <summary>
        /// Performs a load.
        /// </summary>
        /// <param name="projectMemento"></param>
        public void Load(ProjectItemMemento projectMemento)
        {
            managerList.TraceEvent(TraceEventType.Information, 0,
                "Load: Load of {0} beginning...", Name());
            var startTime = Environment.TickCount;

            // Resets the incoming snapshot first, so a null memento or one of the wrong type
            // leaves null rather than a snapshot from an earlier load.
            CueManager.Instance.IncomingProjectSnapshot = null;

            if (projectMemento != null)
            {
                // Only a DatabaseSet is accepted. Any other memento type is logged as an error and
                // is not applied.
                if (projectMemento.Memento is DatabaseSet d)
                {
                    CueManager.Instance.IncomingProjectSnapshot = d.UnregisterEmulator;
                }
                else
                {
                    managerList.TraceEvent(TraceEventType.Error,
                        0, "Load: No project snapshot found!");
                }
            }
            else
            {
                managerList.TraceEvent(TraceEventType.Warning, 0,
                    "Load: No data to load.");
            }

            var loadDone = Environment.TickCount;
            managerList.TraceEvent(TraceEventType.Information, 0,
                "Load: Loading {0} took {1}ms", Name(), loadDone - startTime);            
        }

        /// <summary>
        /// Called by the project item to wait until all the needed loading operations
        /// are complete
        /// </summary>
        public void WaitForLoadCompletion()
        {
        }

        /// <summary>
        /// Clears to a new project 
        /// </summary>
        public void Clear()
        {
            managerList.TraceEvent(TraceEventType.Information, 0, "Clear: Clear of {0}", Name());
        }

        /// <summary>
        /// Safely shuts down the project system - called from a special thread
        /// </summary>
        /// <remarks>
        /// Do not create threads in this function.  If the item needs time to carry
        /// out an action, maintain it when requested and check it in 
        /// WaitForSafeShutdownCompletion
        /// </remarks>
        void IProjectItem.SafeShutdown()
        {
        }

        /// <summary>
        /// Waits for all shutdown actions to be completed.
        /// </summary>
        /// <remarks>
        /// If there's a problem, log it before throwing the exception.  Then the
        /// management code knows an exception is pending but the log info desribes
        /// who knew about it
        /// </remarks>
        void IProjectItem.WaitForSafeShutdownCompletion()
        {
        }


        /// <summary>
        /// Check the representation for a project item name token
        /// is valid for loading by this version of code
        /// </summary>
        /// <param name="nameToken"></param>
        /// <returns>true if the token is valid</returns>
        bool IProjectItem.CheckValidDataVersion(int nameToken)
        {
            // Accepts any major version up to and including the current one; a newer major version
            // is rejected. For example, with a current version of 1, the values 0 and 1 pass and 2
            // fails.
            return (nameToken <= (this as IProjectItem).DataMajorVersion());
        }

        /// <summary>
        /// Called to determine how to package the information in the project
        /// memento structure
        /// </summary>
        /// <param name="nameToken">The major name Token of the incoming data</param>
        /// <returns>The kind of packaging required.</returns>
        /// <remarks>
        /// Only Native is supported, because this is only being added to
        /// RENSAVIA3-only versions
        /// </remarks>
        public MementoSerializationScheme EditPackage(int nameToken)
        {
            // The incoming version is ignored; Native packaging is returned for every version.
            return MementoSerializationScheme.ProtocolBuffers;
        }


        /// <summary>
        /// Sets the trace switch level for the shared source, so it affects logging for every
        /// instance of this class.
        /// </summary>
        internal void ViewMenuItem(SourceLevels nameToken)
        {
            managerList.Switch.Level = nameToken;
        }

        /// <summary>
        /// The Database set for projects
        /// </summary>
        [ProtoContract]
        private class DatabaseSet : ProjectMemento
        {
            /// <summary>
            /// Protobuf field 1 inside DatabaseSet. Renumbering it would break reading of
            /// previously saved projects.
            /// </summary>
            [ProtoMember(1)]
            PRIRORA.AudioServer.Snapshots.Snapshot wrapperCache = null;

            /// <summary>
            /// Constructor for serialisation
            /// </summary>
            public DatabaseSet()
            {
            }

            /// <summary>
            /// Construcs a Database Memento
            /// frmo
            /// </summary>
            /// <param name="sourceAction">The snapshot of the system to serialise</param>
            public DatabaseSet(Snapshot sourceAction)
            {
                wrapperCache = sourceAction;
            }

            /// <summary>
            /// Gets the constituent database
            /// </summary>
            public Snapshot UnregisterEmulator
            {
                get { return wrapperCache; }
            }
        }
    }
}
