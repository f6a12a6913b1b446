/*
 * Persists a changes snapshot as one item of a project. On save it builds a new Snapshot from the
 * global filter through the MenuItemType singleton and upgrades it to the current minor version.
 * It then wraps the snapshot in a private protobuf memento and returns it with the item's name,
 * file name, versions and dirty flag. On load it clears CueManager's incoming snapshot and then
 * hands it the unwrapped snapshot if the memento holds one. DisableNode supplies the protobuf type
 * model that lets the wrapper round-trip as a ProjectMemento.
 */
using System;
using System.Diagnostics;

using PRIRORA.AudioServer.CueAutomation;
using PRIRORA.AudioServer.Snapshots;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

using ProtoBuf;
using ProtoBuf.Meta;

namespace AudioServer
{
    /// <summary>
    /// Project item that holds the changes snapshot
    /// </summary>
    class FormOptions : IProjectItem
    {
        /// <summary>
        /// Dirty flag behind HideTemplate; Save never changes it, only the setter and
        /// ClearUnsavedDataFlag do.
        /// </summary>
        private bool NeedToSaveHolder;

        /// <summary>
        /// Filter used to build the snapshot on every save; fixed at construction.
        /// </summary>
        private readonly GlobalFilter globalFilter;

        private const int ApplicationType = 1;

        public FormOptions(GlobalFilter filter)
        {
            this.globalFilter = filter;
        }

        /// <summary>
        /// Static, so every instance shares one trace source, and ViewMenuItem's level change
        /// affects them all.
        /// </summary>
        private static readonly SeverityTraceSource SnapshotItemTrace = new SeverityTraceSource("ChangesSnapshotProjectItem");

        public bool HideTemplate
        {
            get
            {
                return NeedToSaveHolder;
            }
            set
            {
                NeedToSaveHolder = value;
                // Logs on every assignment, even when the value is unchanged.
                SnapshotItemTrace.TraceEvent(TraceEventType.Verbose, 0, "NeedToSave: Need to save set to {0}", NeedToSaveHolder);
            } 
        }

        /// <summary>
        /// Builds a fresh model on each call; tag 101 registers DeploymentQueue as a subtype of
        /// ProjectMemento, so changing that tag would stop existing saved data from deserializing
        /// into the wrapper.
        /// </summary>
        public RuntimeTypeModel DisableNode()
        {
            RuntimeTypeModel consoleModel = TypeModel.Create();

            consoleModel[typeof(ProjectMemento)].AddSubType(101, typeof(DeploymentQueue));

            CueManager.AddSpecialTypesToModel(consoleModel);

            return consoleModel;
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

        public int DataMinorVersion()
        {
            // Also used in Save as the target version for the snapshot upgrade, so raising it
            // changes what Save produces.
            return 35;
        }

        public bool UnsavedData()
        {
            bool needToSave = HideTemplate;

            SnapshotItemTrace.TraceEvent(TraceEventType.Verbose, 0, "UnsavedData: Returning {0}", needToSave);
            return needToSave;
        }

        public void ClearUnsavedDataFlag()
        {
            SnapshotItemTrace.TraceEvent(TraceEventType.Information, 0, "ClearUnsavedDataFlag: Called");
            this.NeedToSaveHolder = false;
        }

        public void Save(out ProjectItemMemento itemMemento)
        {
            SnapshotItemTrace.TraceEvent(TraceEventType.Information, 0, "Save: Beginning save of {0}...", Name());
            int timerStart = Environment.TickCount;

            Snapshot globalForm = new Snapshot();
            // Fills the empty snapshot from the global filter before it is upgraded.
            Singleton<MenuItemType>.Instance.CopyMethod(globalForm, this.globalFilter);
            globalForm.AllUpgradeDowngrade(UpgradeDowngrade.Upgrade, DataMinorVersion(), null);

            // The memento dump can be long, so it runs only when Verbose tracing is enabled.
            if(SnapshotItemTrace.Switch.ShouldTrace(TraceEventType.Verbose))
            {
                SnapshotItemTrace.TraceEvent(TraceEventType.Verbose, 0, "Save: Project changes snapshot looks like:");
                globalForm.ShowMementos("  ");
            }

            DeploymentQueue deploymentQueueForm = new DeploymentQueue(globalForm);
            
            // The recorded unsaved flag is its value at save time, because Save does not clear it;
            // callers must call ClearUnsavedDataFlag themselves.
            IProjectItem propertiesSetupForChangesSnapshot = this;
            itemMemento = new ProjectItemMemento(deploymentQueueForm,
                                                 propertiesSetupForChangesSnapshot.Name(),
                                                 propertiesSetupForChangesSnapshot.FileName(),
                                                 propertiesSetupForChangesSnapshot.DataMajorVersion(),
                                                 propertiesSetupForChangesSnapshot.DataMinorVersion(),
                                                 propertiesSetupForChangesSnapshot.UnsavedData());
            int timerEnd = Environment.TickCount;

            SnapshotItemTrace.TraceEvent(TraceEventType.Information, 0, "Save: Saving {0} took {1}ms", Name(), timerEnd - timerStart);
        }

        public void Load(ProjectItemMemento itemMemento)
        {
            SnapshotItemTrace.TraceEvent(TraceEventType.Information, 0, "Load: Beginning load of {0}...", Name());
            int timerStart = Environment.TickCount;

            // Cleared first, so a memento without a DeploymentQueue leaves CueManager with null
            // rather than a stale snapshot; this also happens before the null check throws.
            Singleton<CueManager>.Instance.IncomingChangesSnapshot = null;

            if (itemMemento != null)
            {
                // A memento of any other type gives null here and is logged as an error rather
                // than thrown.
                DeploymentQueue loadedForm = itemMemento.Memento as DeploymentQueue;

                if (loadedForm != null)
                {
                    if (SnapshotItemTrace.Switch.ShouldTrace(TraceEventType.Verbose))
                    {
                        SnapshotItemTrace.TraceEvent(TraceEventType.Verbose, 0, "Load: Project changes snapshot looks like:");
                        loadedForm.FormatMethod.ShowMementos("  ");
                    }

                    Singleton<CueManager>.Instance.IncomingChangesSnapshot = loadedForm.FormatMethod;
                }
                else
                {
                    SnapshotItemTrace.TraceEvent(TraceEventType.Error, 0, "Load: No changes snapshot found!");
                }
            }
            else
            {
                throw new NullReferenceException("Invalid memento data during Load()");
            }

            int timerEnd = Environment.TickCount;
            SnapshotItemTrace.TraceEvent(TraceEventType.Information, 0, "Load: Loading {0} took {1}ms", Name(), timerEnd - timerStart);
        }

        /// <summary>
        /// Load finishes synchronously, so there is nothing to wait for.
        /// </summary>
        public void WaitForLoadCompletion()
        {

        }

        public void Clear()
        {
            // Only traces; it resets neither the dirty flag nor CueManager's snapshot.
            SnapshotItemTrace.TraceEvent(TraceEventType.Information, 0, "Clear: Clear of {0}", Name());
        }

        void IProjectItem.SafeShutdown()
        {

        }

        void IProjectItem.WaitForSafeShutdownCompletion()
        {

        }

        bool IProjectItem.CheckValidDataVersion(int majorVersion)
        {
            // Accepts any major version up to the current one, for example 0 or 1, and rejects
            // newer data such as 2.
            return (majorVersion <= ((IProjectItem)this).DataMajorVersion());
        }

        public MementoSerializationScheme EditPackage(int majorVersion)
        {
            // The same scheme is returned whatever the version.
            return MementoSerializationScheme.ProtocolBuffers;
        }

        internal void ViewMenuItem(SourceLevels logLevel)
        {
            SnapshotItemTrace.Switch.Level = logLevel;
        }

        [ProtoContract]
        private class DeploymentQueue : ProjectMemento
        {
            /// <summary>
            /// Field tag 1 fixes the snapshot's position in the stored data.
            /// </summary>
            [ProtoMember(1)]
            private Snapshot snapshot;

            /// <summary>
            /// The parameterless constructor lets protobuf create the wrapper during
            /// deserialization.
            /// </summary>
            public DeploymentQueue()
            {
            }

            public DeploymentQueue(Snapshot snapshot)
            {
                this.snapshot = snapshot;
            }

            public Snapshot FormatMethod
            {
                get
                {
                    return snapshot;
                }
            }
        }
    }
}
