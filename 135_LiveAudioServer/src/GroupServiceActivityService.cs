/*
 * Saves and restores a project's I/O configuration as a versioned memento. The configuration
 * covers internal I/O, local MADI cards, FX loop cards, Blacklight cards and offline Dante
 * devices. BuildMemento captures each component's current snapshot. ApplyMemento loads each
 * non-null section in a fixed order and throws on the first load that fails. While ApplyMemento
 * runs, the calling thread's id is kept in a shared list. IsOnMementoApplyingThread lets code on
 * that thread tell that it is running inside a restore.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Threading;
using PRIRORA.AudioServer.IO;
using PRIRORA.AudioServer.IO.Configuration;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.SolraLor;
using PRIRORA.LocalIO;
using PRIRORA.Madi.GenericControl;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
using PRIRORA.ConsoleIO;

namespace LiveAudioServer
{
    /// <summary>
    /// Shared creation means one instance per container, so the thread-id list is shared by every
    /// thread that calls into it.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(ProjectItem))]
    sealed class GroupServiceActivityService : ProjectItem
    {
        [Import]
        private InternalIODriver InternalIODriver;

        [Import]
        private DeploymentManagerActivityService OfflineDanteDevicesSnapshotter;

        /// <summary>
        /// The controllers are looked up through GetController on each access rather than cached.
        /// </summary>
        GlobalMadiBufferCardsController MadiController { get { return GetController<GlobalMadiBufferCardsController>(); } }
        private GlobalFxLoopController FxLoopController { get { return GetController<GlobalFxLoopController>(); } }
        private PRIRORA.Blacklight.GenericControl.GlobalMadiOnBlacklightController BlacklightController { get { return GetController<PRIRORA.Blacklight.GenericControl.GlobalMadiOnBlacklightController>(); } }

        /// <summary>
        /// Holds the managed ids of threads currently inside ApplyMemento. Every read and write
        /// locks on the list itself.
        /// </summary>
        private readonly List<int> applyingThreadIds = new List<int>();

        /// <summary>
        /// Together with the minor version below, the base class is told the memento format is
        /// version 3.1.
        /// </summary>
        protected override int CurrentMajorVersion
        {
            get { return 3; }
        }

        protected override int CurrentMinorVersion
        {
            get { return 1; }
        }

        public override Type ProjectMementoType
        {
            get { return typeof (Memento); }
        }

        /// <summary>
        /// Yields internal I/O first, then the base class's components, then the offline Dante
        /// devices last.
        /// </summary>
        protected override IEnumerable<ISnapshotable> SnapshotableComponents
        {
            get
            {
                yield return InternalIODriver;

                foreach (ISnapshotable component in base.SnapshotableComponents)
                {
                    yield return component;
                }

                yield return OfflineDanteDevicesSnapshotter;
            }
        }

        /// <summary>
        /// Each snapshot is read from its component at call time. The result is a point-in-time
        /// copy of the whole I/O setup.
        /// </summary>
        protected override ProjectMemento BuildMemento()
        {
            return new Memento
                       {
                           InternalIOSettings = InternalIODriver.CurrentSnapshot,
                           LocalMadiCardConfigurations = MadiController.CurrentSnapshot,
                           EffectsLoopCardConfigurations = FxLoopController.CurrentSnapshot,
                           BlacklightCardConfigurations = BlacklightController.CurrentSnapshot,
                           OfflineDanteDevicesSettings = OfflineDanteDevicesSnapshotter.CurrentSnapshot
                       };
        }

        public override bool IsOnMementoApplyingThread
        {
            // The lock is needed because ApplyMemento may add or remove ids from other threads at
            // the same time.
            get { lock (applyingThreadIds) { return applyingThreadIds.Contains(Thread.CurrentThread.ManagedThreadId); } }
        }

        protected override void ApplyMemento(ProjectMemento projectMemento)
        {
            int threadId = Thread.CurrentThread.ManagedThreadId;

            try
            {
                lock (applyingThreadIds)
                {
                    // The Contains check keeps each thread id in the list at most once.
                    if (!applyingThreadIds.Contains(threadId))
                    {
                        applyingThreadIds.Add(threadId);
                    }
                }

                // A memento of any other type throws here. It is inside the try, so the finally
                // still removes the thread id.
                var projectMementoAsMemento = (Memento) projectMemento;

                PRIRORA.NetworkTypes.IODevice.InternalIOSettings[] internalIoSettings = projectMementoAsMemento.InternalIOSettings;
                // A null section means the project holds no data for it, and that component is
                // left as it is.
                if (internalIoSettings != null)
                {
                    Trace.TraceEvent(TraceEventType.Verbose, 0, "Loading internal I/O settings from project.");
                    // A failed load aborts the remaining sections. Sections already loaded earlier
                    // in this method stay applied.
                    if (!InternalIODriver.LoadSnapshot(internalIoSettings))
                    {
                        throw new InvalidOperationException("Failed to load internal I/O configuration.");
                    }
                }

                PRIRORA.NetworkTypes.IODevice.CardConfiguration[] localMadiConfigurations = projectMementoAsMemento.LocalMadiCardConfigurations;
                if (localMadiConfigurations != null)
                {
                    Trace.TraceEvent(TraceEventType.Verbose, 0, "Loading local MADI card configurations from project.");
                    if (!MadiController.LoadSnapshot(localMadiConfigurations))
                    {
                        throw new InvalidOperationException("Failed to load MADI configuration.");
                    }
                }

                PRIRORA.NetworkTypes.IODevice.CardConfiguration[] effectsLoopConfigurations = projectMementoAsMemento.EffectsLoopCardConfigurations;
                if (effectsLoopConfigurations != null)
                {
                    Trace.TraceEvent(TraceEventType.Verbose, 0, "Loading FX Loop card configurations from project.");
                    if (!FxLoopController.LoadSnapshot(effectsLoopConfigurations))
                    {
                        throw new InvalidOperationException("Failed to load Fx Loop configuration.");
                    }
                }

                PRIRORA.NetworkTypes.IODevice.CardConfiguration[] blacklightConfigurations = projectMementoAsMemento.BlacklightCardConfigurations;
                if (blacklightConfigurations != null)
                {
                    Trace.TraceEvent(TraceEventType.Verbose, 0, "Loading Blacklight configuration from project.");
                    if (!BlacklightController.LoadSnapshot(blacklightConfigurations))
                    {
                        throw new InvalidOperationException("Failed to load Blacklight configuration.");
                    }
                }

                OfflineDeviceSettingsCollection offlineDanteDevicesSettings =
                    projectMementoAsMemento.OfflineDanteDevicesSettings;

                // The cast to object makes this a plain reference null check, bypassing any
                // equality operator the collection type defines.
                if ((object) offlineDanteDevicesSettings != null)
                {
                    Trace.TraceEvent(TraceEventType.Verbose, 0, "Loading offline Dante devices from project.");
                    if (!OfflineDanteDevicesSnapshotter.LoadSnapshot(offlineDanteDevicesSettings))
                    {
                        throw new InvalidOperationException("Failed to load offline Dante devices configuration.");
                    }
                }
            }
            finally
            {
                // Running in finally guarantees the id is removed whether the loads succeed or
                // throw.
                lock (applyingThreadIds)
                {
                    applyingThreadIds.Remove(threadId);
                }
            }
        }
    }
}
