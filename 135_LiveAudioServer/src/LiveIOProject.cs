/*
 * Saves and restores the live server's I/O configuration as part of a project. BuildMemento
 * collects the current snapshot of the internal I/O driver, the three global card controllers and
 * the offline Dante devices snapshotter into one Memento. ApplyMemento passes each non-null
 * section back through LoadSnapshot in a fixed order and throws on the first load that fails.
 * While a restore runs, the calling thread's id is recorded so that IsOnMementoApplyingThread can
 * tell code on that thread it is being driven by a restore. The card controllers are looked up
 * through GetController on every access rather than stored.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Threading;
using PRIRORA.AudioServer.IO;
using PRIRORA.AudioServer.IO.Configuration;
using PRIRORA.ConsoleIO;
using PRIRORA.SolraLor;
using PRIRORA.LocalIO;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.Madi.GenericControl;
using PRIRORA.Blacklight.GenericControl;

namespace LiveAudioServer
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof (ProjectItem))]
    sealed class LiveIoProject : ProjectItem
    {
        /// <summary>
        /// Managed thread ids of threads currently inside ApplyMemento; the Contains check before
        /// Add keeps each id in the list at most once.
        /// </summary>
        private readonly List<int> _projectIsBeingApplied = new List<int>();

        [Import]
        private InternalIODriver InternalIODriver { get; set; }

        private GlobalMadiBufferCardsController GlobalMadiBufferCardsController
        {
            get { return GetController<GlobalMadiBufferCardsController>(); }
        }

        private GlobalFxLoopController GlobalFxLoopController
        {
            get { return GetController<GlobalFxLoopController>(); }
        }

        private GlobalMadiOnBlacklightController GlobalMadiOnBlacklightController
        {
            get { return GetController<GlobalMadiOnBlacklightController>(); }
        }

        /// <summary>
        /// With CurrentMajorVersion this marks saved projects as version 3.1.
        /// </summary>
        protected override int CurrentMinorVersion
        {
            get { return 1; }
        }

        protected override int CurrentMajorVersion
        {
            get { return 3; }
        }

        public override Type ProjectMementoType
        {
            get { return typeof (Memento); }
        }

        [Import]
        private OfflineDanteDevicesSnapshotter OfflineDanteDevicesSnapshotter { get; set; }

        /// <summary>
        /// Order is internal I/O driver first, then every component the base class supplies, then
        /// the offline Dante devices snapshotter last.
        /// </summary>
        protected override IEnumerable<ISnapshotable> SnapshotableComponents
        {
            get
            {
                yield return InternalIODriver;
                foreach (var global in base.SnapshotableComponents)
                {
                    yield return global;
                }

                yield return OfflineDanteDevicesSnapshotter;
            }
        }

        /// <summary>
        /// Each section is read from the component's CurrentSnapshot at the moment the memento is
        /// built, so the memento reflects state at save time.
        /// </summary>
        protected override ProjectMemento BuildMemento()
        {
            return new Memento
                   {
                       InternalIOSettings = InternalIODriver.CurrentSnapshot,
                       LocalMadiCardConfigurations = GlobalMadiBufferCardsController.CurrentSnapshot,
                       EffectsLoopCardConfigurations = GlobalFxLoopController.CurrentSnapshot,
                       BlacklightCardConfigurations = GlobalMadiOnBlacklightController.CurrentSnapshot,
                       OfflineDanteDevicesSettings = OfflineDanteDevicesSnapshotter.CurrentSnapshot
                   };
        }

        public override bool IsOnMementoApplyingThread
        {
            // True only between the Add and the finally block of ApplyMemento on the same thread;
            // any other thread sees false.
            get { return _projectIsBeingApplied.Contains(Thread.CurrentThread.ManagedThreadId); }
        }
        protected override void ApplyMemento(ProjectMemento projectMemento)
        {
            Memento memento = (Memento)projectMemento;
            int threadId = Thread.CurrentThread.ManagedThreadId;
            try
            {
                if (!_projectIsBeingApplied.Contains(threadId))
                {
                    _projectIsBeingApplied.Add(threadId);
                }

                var internalIOSettings = memento.InternalIOSettings;
                // A null section is skipped, so LoadSnapshot is not called and that component is
                // not changed by this restore.
                if (internalIOSettings != null)
                {
                    Trace.TraceEvent(TraceEventType.Verbose, 0, "Loading internal I/O settings from project.");
                    if (!InternalIODriver.LoadSnapshot(internalIOSettings))
                    {
                        // Throwing here stops the sequence: sections loaded before this one stay
                        // loaded and the later ones are never attempted.
                        throw new InvalidOperationException("Failed to load internal I/O configuration.");
                    }
                }

                var localMadiCardSettings = memento.LocalMadiCardConfigurations;
                if (localMadiCardSettings != null)
                {
                    Trace.TraceEvent(TraceEventType.Verbose, 0, "Loading local MADI card configurations from project.");
                    if (!GlobalMadiBufferCardsController.LoadSnapshot(localMadiCardSettings))
                    {
                        throw new InvalidOperationException("Failed to load MADI configuration.");
                    }
                }

                // FX loop settings are loaded through GlobalFxLoopController, which is the
                // controller BuildMemento read them from.
                var fxLoopCardSettings = memento.EffectsLoopCardConfigurations;
                if (fxLoopCardSettings != null)
                {
                    Trace.TraceEvent(TraceEventType.Verbose, 0, "Loading FX Loop card configurations from project.");
                    if (!GlobalFxLoopController.LoadSnapshot(fxLoopCardSettings))
                    {
                        throw new InvalidOperationException("Failed to load Fx Loop configuration.");
                    }
                }

                var blacklightCardSettings = memento.BlacklightCardConfigurations;
                if (blacklightCardSettings != null)
                {
                    Trace.TraceEvent(TraceEventType.Verbose, 0, "Loading Blacklight configuration from project.");
                    if (!GlobalMadiOnBlacklightController.LoadSnapshot(blacklightCardSettings))
                    {
                        throw new InvalidOperationException("Failed to load Blacklight configuration.");
                    }
                }

                var offlineDeviceNames = memento.OfflineDanteDevicesSettings;
                if (offlineDeviceNames != null)
                {
                    Trace.TraceEvent(TraceEventType.Verbose, 0, "Loading offline Dante devices from project.");
                    if (!OfflineDanteDevicesSnapshotter.LoadSnapshot(offlineDeviceNames))
                    {
                        throw new System.InvalidOperationException("Failed to load offline Dante devices configuration.");
                    }
                }
            }
            finally
            {
                // Runs on success and on exception alike, so a failed load never leaves the thread
                // reported as still applying.
                _projectIsBeingApplied.Remove(threadId);
            }
        }
    }
}
