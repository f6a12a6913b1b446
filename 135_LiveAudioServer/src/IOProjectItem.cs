/*
 * Saves and restores the server's I/O configuration as part of a project. BuildMemento reads the
 * current snapshot from the internal I/O driver, three card controllers and the offline device
 * snapshotter into one memento. ApplyMemento pushes each non-null section back into the same
 * component in a fixed order. While ApplyMemento runs, the calling thread's managed id sits in a
 * shared list, so IsOnMementoApplyingThread can tell code on that thread that a load is in
 * progress. The controllers are looked up through GetController on each access rather than
 * imported.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Threading;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.AudioServer.IO;
using PRIRORA.AudioServer.IO.Configuration;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.ConsoleIO;
using PRIRORA.Blacklight.GenericControl;
using PRIRORA.SolraLor;
using PRIRORA.LocalIO;
using PRIRORA.Madi.GenericControl;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
using Project = PRIRORA.AudioServer.IO.Configuration.Memento;
namespace LiveAudioServer
{
    /// <summary>
    /// The shared creation policy gives one instance per container, so the thread id list is shared
    /// by every thread that applies a memento through this item.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof (ProjectItem))]
    internal sealed class IOProjectItem : ProjectItem
    {
        #region MEF imports

        /// <summary>
        /// Filled by MEF after construction, so it is still null inside the constructor; the same
        /// instance is both a snapshot source and an entry in SnapshotableComponents.
        /// </summary>
        [Import]
        private InternalIODriver InternalIODriver { get; set; }

        [Import]
        private CommandServiceEditorSerializer OfflineDanteDevicesSnapshotter { get; set; }

        #endregion

        #region Constructors

        public IOProjectItem()
        {
        }

        #endregion

        #region Controller accessors

        /// <summary>
        /// Resolved anew through GetController on every read; BuildMemento and ApplyMemento each
        /// fetch it at the point of use.
        /// </summary>
        private GlobalMadiBufferCardsController MadiBufferCardsController
        {
            get
            {
                return GetController<GlobalMadiBufferCardsController>();
            }
        }


        private GlobalFxLoopController FxLoopController
        {
            get
            {
                return GetController<GlobalFxLoopController>();
            }
        }

        private GlobalMadiOnBlacklightController BlacklightController
        {
            get { return GetController<GlobalMadiOnBlacklightController>(); }
        }

        #endregion

        /// <summary>
        /// Together with CurrentMinorVersion this gives version 3.1 for the mementos this item
        /// writes.
        /// </summary>
        protected override int CurrentMajorVersion
        {
            get { return 3; }
        }

        protected override int CurrentMinorVersion
        {
            get { return 1; }
        }

        /// <summary>
        /// Names the memento class for this item; ApplyMemento casts incoming mementos to this same
        /// class.
        /// </summary>
        public override System.Type ProjectMementoType
        {
            get { return typeof (Project); }
        }

        /// <summary>
        /// Yields the internal driver first, then every component supplied by the base class, and
        /// the offline device snapshotter last.
        /// </summary>
        protected override IEnumerable<ISnapshotable> SnapshotableComponents
        {
            get
            {
                yield return InternalIODriver;
                foreach (ISnapshotable ioProvider in base.SnapshotableComponents)
                    yield return ioProvider;
                yield return OfflineDanteDevicesSnapshotter;
            }
        }

        /// <summary>
        /// Each property is filled from the matching component's current snapshot; ApplyMemento
        /// reads the same properties back into the same components.
        /// </summary>
        protected override ProjectMemento BuildMemento()
        {
            return new Project
            {
                InternalIOSettings = InternalIODriver.CurrentSnapshot,
                LocalMadiCardConfigurations = MadiBufferCardsController.CurrentSnapshot,
                EffectsLoopCardConfigurations = FxLoopController.CurrentSnapshot,
                BlacklightCardConfigurations = BlacklightController.CurrentSnapshot,
                OfflineDanteDevicesSettings = OfflineDanteDevicesSnapshotter.CurrentSnapshot,
            };
        }

        
        
        /// <summary>
        /// Holds the managed thread ids of threads currently inside ApplyMemento; every access
        /// takes a lock on the list itself.
        /// </summary>
        private readonly List<int> applyingThreadIds = new List<int>();
        public override bool IsOnMementoApplyingThread
        {
            get { lock (applyingThreadIds) return applyingThreadIds.Contains(Thread.CurrentThread.ManagedThreadId); }
        }

        protected override void ApplyMemento(ProjectMemento projectMemento)
        {
            // Captured once so the finally block removes exactly the id that was added.
            int currentThreadId = Thread.CurrentThread.ManagedThreadId;
            try
            {
                // The lock covers only the following if statement; the Contains check keeps a
                // thread id from being added twice.
                lock (applyingThreadIds)
                if (!applyingThreadIds.Contains(currentThreadId))
                {
                    applyingThreadIds.Add(currentThreadId);
                }

                // Throws InvalidCastException if the memento is not of the type named by
                // ProjectMementoType.
                var typedSource = (Project) projectMemento;
                // load internal I/O
                InternalIOSettings[] internalIoSettings = typedSource.InternalIOSettings;
                // A null section is skipped and leaves that component's current configuration as
                // it is.
                if (internalIoSettings != null)
                {
                    Trace.TraceEvent(TraceEventType.Verbose, 0, "Loading internal I/O settings from project.");
                    // A false result aborts the whole load: sections already loaded stay applied
                    // and later ones are not attempted.
                    if (!InternalIODriver.LoadSnapshot(internalIoSettings))
                        throw new System.InvalidOperationException("Failed to load internal I/O configuration.");
                }

                // load MADI I/O
                CardConfiguration[] localMadiCardConfigurations = typedSource.LocalMadiCardConfigurations;
                if (localMadiCardConfigurations != null)
                {
                    Trace.TraceEvent(TraceEventType.Verbose, 0, "Loading local MADI card configurations from project.");
                    if (!MadiBufferCardsController.LoadSnapshot(localMadiCardConfigurations))
                        throw new System.InvalidOperationException("Failed to load MADI configuration.");
                }

                // load FX Loop I/O
                CardConfiguration[] effectsLoopCardConfigurations = typedSource.EffectsLoopCardConfigurations;
                if (effectsLoopCardConfigurations != null)
                {
                    Trace.TraceEvent(TraceEventType.Verbose, 0,
                        "Loading FX Loop card configurations from project.");
                    if (!FxLoopController.LoadSnapshot(effectsLoopCardConfigurations))
                        throw new System.InvalidOperationException("Failed to load Fx Loop configuration.");
                }

                // load Blacklight I/O
                CardConfiguration[] blacklightCardConfigurations = typedSource.BlacklightCardConfigurations;
                if (blacklightCardConfigurations != null)
                {
                    Trace.TraceEvent(TraceEventType.Verbose, 0,
                        "Loading Blacklight configuration from project.");
                    if (!BlacklightController.LoadSnapshot(blacklightCardConfigurations))
                        throw new System.InvalidOperationException("Failed to load Blacklight configuration.");
                }

                // load Offline Dante Devices
                OfflineDeviceSettingsCollection offlineDanteDevicesSettings = typedSource.OfflineDanteDevicesSettings;
                if (offlineDanteDevicesSettings != null)
                {
                    Trace.TraceEvent(TraceEventType.Verbose, 0,
                        "Loading offline Dante devices from project.");
                    if (!OfflineDanteDevicesSnapshotter.LoadSnapshot(offlineDanteDevicesSettings))
                        throw new System.InvalidOperationException("Failed to load offline Dante devices configuration.");
                }
            }
            finally
            {
                // Runs on success and on any exception, so the thread no longer counts as applying
                // once the method returns.
                lock (applyingThreadIds) applyingThreadIds.Remove(currentThreadId);
            }
        }
    }
}
