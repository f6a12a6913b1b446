/*
 * Saves and restores the server's I/O configuration as one section of a project. BuildMemento
 * reads current snapshots from the internal I/O driver, the MADI buffer card, FX loop and
 * MADI-on-Blacklight controllers and the offline Dante devices snapshotter into a Memento.
 * ApplyMemento loads each non-null section back in that same order and throws
 * InvalidOperationException at the first load that fails. While a load runs, the calling thread's
 * ID is recorded, so IsOnMementoApplyingThread lets callbacks on that thread tell changes caused
 * by the load apart from other changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Threading;
using PRIRORA.AudioServer.IO;
using PRIRORA.AudioServer.IO.Configuration;
using PRIRORA.Blacklight.GenericControl;
using PRIRORA.ConsoleIO;
using PRIRORA.SolraLor;
using PRIRORA.Madi.GenericControl;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
using PRIRORA.LocalIO;

namespace LiveAudioServer
{
    /// <summary>
    /// The Shared creation policy gives one instance per container, so every caller shares
    /// m_applyingThreadIds, and that is why access to it is locked.
    /// </summary>
    [Export(typeof(ProjectItem))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class DiskStackDriveConverter : ProjectItem
    {
        private InternalIODriver m_internalIODriver;

        private AddinLoaderDriveConverter m_offlineDanteDevicesSnapshotter;

        /// <summary>
        /// Holds the IDs of threads currently inside ApplyMemento, so IsOnMementoApplyingThread can
        /// tell callbacks caused by a load apart from user changes. Access to the list is locked.
        /// </summary>
        private List<int> m_applyingThreadIds = new List<int>();

        /// <summary>
        /// MEF sets imported properties after construction, so both imports are null inside the
        /// constructor.
        /// </summary>
        [Import]
        private InternalIODriver InternalIODriver
        {
            get { return m_internalIODriver; }
            set { m_internalIODriver = value; }
        }

        [Import]
        private AddinLoaderDriveConverter OfflineDanteDevicesSnapshotter
        {
            get { return m_offlineDanteDevicesSnapshotter; }
            set { m_offlineDanteDevicesSnapshotter = value; }
        }

        /// <summary>
        /// The three controllers are looked up through GetController on each access rather than
        /// cached here.
        /// </summary>
        private GlobalMadiBufferCardsController MadiBufferCardsController => GetController<GlobalMadiBufferCardsController>();

        private GlobalFxLoopController FxLoopController => GetController<GlobalFxLoopController>();

        private GlobalMadiOnBlacklightController MadiOnBlacklightController => GetController<GlobalMadiOnBlacklightController>();

        protected override int CurrentMajorVersion => 3;

        protected override int CurrentMinorVersion => 1;

        public override Type ProjectMementoType => typeof(Memento);

        /// <summary>
        /// The iterator is lazy: the internal I/O driver comes first, then the base components,
        /// then the offline Dante snapshotter, and each property is read only when enumeration
        /// reaches it.
        /// </summary>
        protected override IEnumerable<ISnapshotable> SnapshotableComponents
        {
            get
            {
                yield return InternalIODriver;
                foreach (ISnapshotable outline in base.SnapshotableComponents)
                {
                    yield return outline;
                }
                yield return OfflineDanteDevicesSnapshotter;
            }
        }

        public DiskStackDriveConverter()
        {
        }

        /// <summary>
        /// Each snapshot is taken from the component's state at the time of the call, so the
        /// memento shows the configuration as it is now.
        /// </summary>
        protected override ProjectMemento BuildMemento()
        {
            Memento memento = new Memento();
            memento.InternalIOSettings = InternalIODriver.CurrentSnapshot;
            memento.LocalMadiCardConfigurations = MadiBufferCardsController.CurrentSnapshot;
            memento.EffectsLoopCardConfigurations = FxLoopController.CurrentSnapshot;
            memento.BlacklightCardConfigurations = MadiOnBlacklightController.CurrentSnapshot;
            memento.OfflineDanteDevicesSettings = OfflineDanteDevicesSnapshotter.CurrentSnapshot;
            return memento;
        }

        public override bool IsOnMementoApplyingThread
        {
            get
            {
                // The lock keeps this read consistent while another thread adds or removes its ID
                // in ApplyMemento.
                lock (m_applyingThreadIds)
                {
                    return m_applyingThreadIds.Contains(Thread.CurrentThread.ManagedThreadId);
                }
            }
        }

        protected override void ApplyMemento(ProjectMemento projectMemento)
        {
            // The ID is captured before the try, so the finally block removes exactly the ID that
            // was added.
            int managedThreadId = Thread.CurrentThread.ManagedThreadId;
            try
            {
                lock (m_applyingThreadIds)
                {
                    // The Contains check keeps the list free of duplicate IDs for the same thread.
                    if (!m_applyingThreadIds.Contains(managedThreadId))
                    {
                        m_applyingThreadIds.Add(managedThreadId);
                    }
                }
                Memento memento = (Memento)projectMemento;
                InternalIOSettings[] internalIOSettings = memento.InternalIOSettings;
                // A null section is skipped without loading, so that component keeps whatever
                // state it already had.
                if (internalIOSettings != null)
                {
                    ((TraceSource)ProjectItem.Trace).TraceEvent(TraceEventType.Verbose, 0, "Loading internal I/O settings from project.");
                    if (!InternalIODriver.LoadSnapshot(internalIOSettings))
                    {
                        // The throw leaves the remaining sections unloaded; sections already
                        // loaded are not rolled back here.
                        throw new InvalidOperationException("Failed to load internal I/O configuration.");
                    }
                }
                CardConfiguration[] localMadiCardConfigurations = memento.LocalMadiCardConfigurations;
                if (localMadiCardConfigurations != null)
                {
                    ((TraceSource)ProjectItem.Trace).TraceEvent(TraceEventType.Verbose, 0, "Loading local MADI card configurations from project.");
                    if (!MadiBufferCardsController.LoadSnapshot(localMadiCardConfigurations))
                    {
                        throw new InvalidOperationException("Failed to load MADI configuration.");
                    }
                }
                CardConfiguration[] effectsLoopCardConfigurations = memento.EffectsLoopCardConfigurations;
                if (effectsLoopCardConfigurations != null)
                {
                    ((TraceSource)ProjectItem.Trace).TraceEvent(TraceEventType.Verbose, 0, "Loading FX Loop card configurations from project.");
                    if (!FxLoopController.LoadSnapshot(effectsLoopCardConfigurations))
                    {
                        throw new InvalidOperationException("Failed to load Fx Loop configuration.");
                    }
                }
                CardConfiguration[] blacklightCardConfigurations = memento.BlacklightCardConfigurations;
                if (blacklightCardConfigurations != null)
                {
                    ((TraceSource)ProjectItem.Trace).TraceEvent(TraceEventType.Verbose, 0, "Loading Blacklight configuration from project.");
                    if (!MadiOnBlacklightController.LoadSnapshot(blacklightCardConfigurations))
                    {
                        throw new InvalidOperationException("Failed to load Blacklight configuration.");
                    }
                }
                OfflineDeviceSettingsCollection offlineDanteDevicesSettings = memento.OfflineDanteDevicesSettings;
                // The object cast makes this a reference comparison with null, bypassing any ==
                // operator the collection type may define.
                if ((object)offlineDanteDevicesSettings != null)
                {
                    ((TraceSource)ProjectItem.Trace).TraceEvent(TraceEventType.Verbose, 0, "Loading offline Dante devices from project.");
                    if (!OfflineDanteDevicesSnapshotter.LoadSnapshot(offlineDanteDevicesSettings))
                    {
                        throw new InvalidOperationException("Failed to load offline Dante devices configuration.");
                    }
                }
            }
            finally
            {
                // Removal runs even when a load throws. For example, thread 7 enters and the list
                // becomes [7]; the MADI load fails and the finally block restores [];
                // IsOnMementoApplyingThread is then false on that thread again.
                lock (m_applyingThreadIds)
                {
                    m_applyingThreadIds.Remove(managedThreadId);
                }
            }
        }
    }
}
