/*
 * Stores and restores a project's changes snapshot as one item of a saved project. Save creates a
 * new Snapshot, passes it with the GlobalFilter given at construction to the SolutionResolver
 * singleton's UnregisterDevice, and upgrades it to this item's minor version. It then wraps the
 * snapshot in a private protobuf class and returns it in a ProjectItemMemento. Load hands a stored
 * snapshot to the CueManager singleton as its IncomingChangesSnapshot. The protobuf model from
 * ToggleSymbol registers the wrapper class, and Load's cast depends on that registration.
 */
namespace AudioServer
{
    using System;

    using ProtoBuf;
    using ProtoBuf.Meta;

    using PRIRORA.AudioServer.CueAutomation;
    using PRIRORA.AudioServer.Snapshots;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;

    internal class EditorService : IProjectItem
    {
        /// <summary>
        /// Verbose dumps in Save and Load run only when this source's switch allows them, and
        /// InsertSelection sets the switch level.
        /// </summary>
        private static readonly SeverityTraceSource managerID = new SeverityTraceSource("ChangesSnapshotProjectItem");

        private bool dataSet;
        private const int firstSession = 1;                                    // First major file version

        /// <summary>
        /// Held unchanged and used only in Save, as the second argument to the resolver.
        /// </summary>
        private readonly GlobalFilter nameAvailable;

        public EditorService(
            GlobalFilter activeSession)
        {
            this.nameAvailable = activeSession;
        }

        /// <summary>
        /// The unsaved-changes flag; the setter logs every assignment, and UnsavedData reports this
        /// value.
        /// </summary>
        public bool SearchSolution
        {
            get
            {
                return this.dataSet;
            }

            set
            {
                this.dataSet = value;

                managerID.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "NeedToSave: Need to save set to {0}", this.dataSet);
            }
        }

        /// <summary>
        /// Tag 101 identifies ActionCollection inside serialized ProjectMemento data, so changing
        /// it would stop existing saved data from loading as a changes snapshot.
        /// </summary>
        public RuntimeTypeModel ToggleSymbol()
        {
            RuntimeTypeModel model = TypeModel.Create();

            model[typeof(ProjectMemento)].AddSubType(101, typeof(ActionCollection));

            CueManager.AddSpecialTypesToModel(model);

            return model;
        }

        public string Name()
        {
            return "Changes Snapshot";
        }

        public string FileName()
        {
            return "ChangesSnapshot";
        }

        public int DataMajorVersion()
        {
            return 1;
        }

        /// <summary>
        /// Also used in Save as the target of the snapshot upgrade, so raising it changes what Save
        /// writes.
        /// </summary>
        public int DataMinorVersion()
        {
            return 35;
        }

        public bool UnsavedData()
        {
            bool retVal = this.SearchSolution;

            managerID.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "UnsavedData: Returning {0}", retVal);

            return retVal;
        }

        public void ClearUnsavedDataFlag()
        {
            managerID.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "ClearUnsavedDataFlag: Called");

            this.dataSet = false;
        }

        public void Save(out ProjectItemMemento itemMemento)
        {
            managerID.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Save: Beginning save of {0}...", this.Name());

            // TickCount is in milliseconds, so end minus start gives the logged duration.
            int start = Environment.TickCount;

            var publicKey = new Snapshot();

            Singleton<SolutionResolver>.Instance.UnregisterDevice(publicKey, this.nameAvailable);

            // The snapshot is upgraded to the current minor version (35) before it is wrapped.
            publicKey.AllUpgradeDowngrade(UpgradeDowngrade.UPGRADE, DataMinorVersion(), null);


            // The check runs first so the snapshot is only dumped when Verbose tracing is enabled.
            if (managerID.Switch.ShouldTrace(System.Diagnostics.TraceEventType.Verbose))
            {
                managerID.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "Save: Project changes snapshot looks like:");

                publicKey.CloseProject("  ");
            }

            var collection = new ActionCollection(publicKey);

            var item = this as IProjectItem;

            // The memento records the unsaved flag as it is at save time; Save itself does not
            // clear the flag.
            itemMemento = new ProjectItemMemento(collection, item.Name(), item.FileName(), item.DataMajorVersion(), item.DataMinorVersion(), item.UnsavedData());

            int end = Environment.TickCount;

            managerID.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Save: Saving {0} took {1}ms", this.Name(), end - start);
        }

        public void Load(ProjectItemMemento itemMemento)
        {
            managerID.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Load: Beginning load of {0}...", this.Name());

            int start = Environment.TickCount;

            // Cleared first so that a memento without an ActionCollection leaves no stale snapshot
            // from an earlier load.
            Singleton<CueManager>.Instance.IncomingChangesSnapshot = null;

            if(itemMemento != null)
            {
                // The cast yields null for any other memento type; that case is logged as an error
                // and does not throw.
                ActionCollection memento = itemMemento.Memento as ActionCollection;
                if(memento != null)
                {
                    if(managerID.Switch.ShouldTrace(System.Diagnostics.TraceEventType.Verbose))
                    {
                        managerID.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "Load: Project changes snapshot looks like:");

                        memento.ToggleClient.CloseProject("  ");
                    }

                    Singleton<CueManager>.Instance.IncomingChangesSnapshot = memento.ToggleClient;
                }
                else
                {
                    managerID.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Load: No changes snapshot found!");
                }
            }
            else
            {
                // Thrown after the incoming snapshot has already been cleared.
                throw new NullReferenceException("Invalid memento data during Load()");
            }

            int end = Environment.TickCount;

            managerID.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Load: Loading {0} took {1}ms", this.Name(), end - start);
        }

        public void WaitForLoadCompletion()
        {
        }

        public void Clear()
        {
            managerID.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Clear: Clear of {0}", this.Name());
        }

        void IProjectItem.SafeShutdown()
        {
        }

        void IProjectItem.WaitForSafeShutdownCompletion()
        {
        }

        bool IProjectItem.CheckValidDataVersion(int activeSession)
        {
            var item = this as IProjectItem;
            // Accepts any major version up to 1: version 1 or 0 passes, 2 fails.
            return activeSession <= item.DataMajorVersion();
        }

        public MementoSerializationScheme ConnectPackage(int activeSession)
        {
            // Protobuf is returned for every version asked about.
            return MementoSerializationScheme.PB;
        }

        internal void InsertSelection(System.Diagnostics.SourceLevels activeSession)
        {
            managerID.Switch.Level = activeSession;
        }

        /// <summary>
        /// The parameterless constructor lets protobuf-net create instances while deserializing,
        /// and the other constructor is used by Save.
        /// </summary>
        [ProtoContract]
        private class ActionCollection : ProjectMemento
        {
            public ActionCollection()
            {
            }

            public ActionCollection(Snapshot activeSession)
            {
                this.valuesPosition = activeSession;
            }

            public Snapshot ToggleClient
            {
                get
                {
                    return this.valuesPosition;
                }
            }

            /// <summary>
            /// Field tag 1 holds the snapshot in serialized data and must stay stable for saved
            /// projects to load.
            /// </summary>
            [ProtoMember(1)]
            private Snapshot valuesPosition = null;
        }
    }
}
