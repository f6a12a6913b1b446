/*
 * Saves and restores the project's I/O configuration as a version 3.1 Memento. BuildMemento
 * collects the current snapshots of internal I/O, local MADI cards, FX loop cards, Blacklight
 * cards and offline Dante devices. ApplyMemento loads each non-null section back in that same
 * order. While ApplyMemento runs, the calling thread's managed ID sits in a list, so
 * IsOnMementoApplyingThread can tell code on that thread that a load is in progress.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Threading;
using PRIRORA.AudioServer.IO;
using PRIRORA.AudioServer.IO.Configuration;
using PRIRORA.Blacklight.GenericControl;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.ConsoleIO;
using PRIRORA.SolraLor;
using PRIRORA.LocalIO;
using PRIRORA.Madi.GenericControl;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
using PRIRORA.UtilsLib;

namespace LiveAudioServer
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(PRIRORA.AudioServer.IO.ProjectItem))]
    internal sealed class ProjectItem : PRIRORA.AudioServer.IO.ProjectItem
    {
        /// <summary>
        /// Holds the IDs of threads now inside ApplyMemento. An ID is added only when it is absent,
        /// so each ID appears at most once.
        /// </summary>
        private readonly List<int> m_ApplyingThreadIds = new List<int>(1);

        [Import]
        private InternalIODriver InternalIODriver { get; set; }

        [Import]
        private DialogHelperMethodTree OfflineDanteDevicesSnapshotter { get; set; }

        /// <summary>
        /// Each controller is looked up through GetController on every access, so the memento
        /// always uses the currently registered instance.
        /// </summary>
        private GlobalMadiBufferCardsController LocalMadiCardController =>
            GetController<GlobalMadiBufferCardsController>();

        private GlobalFxLoopController FxLoopCardController =>
            GetController<GlobalFxLoopController>();

        private GlobalMadiOnBlacklightController BlacklightController =>
            GetController<GlobalMadiOnBlacklightController>();

        /// <summary>
        /// The version numbers passed to the base class for this project format: major 3, minor 1.
        /// </summary>
        protected override int CurrentMajorVersion { get; } = 3;
        protected override int CurrentMinorVersion { get; } = 1;

        public override Type ProjectMementoType => typeof(PRIRORA.AudioServer.IO.Configuration.Memento);

        /// <summary>
        /// Internal I/O comes first, then the base class's components in their own order, then
        /// offline Dante devices last.
        /// </summary>
        protected override IEnumerable<ISnapshotable> SnapshotableComponents
        {
            get
            {
                yield return InternalIODriver;
                foreach (var componentController in base.SnapshotableComponents)
                {
                    yield return componentController;
                }
                yield return OfflineDanteDevicesSnapshotter;
            }
        }

        protected override ProjectMemento BuildMemento()
        {
            return new Memento()
                   {
                       InternalIOSettings = InternalIODriver.CurrentSnapshot,
                       LocalMadiCardConfigurations = LocalMadiCardController.CurrentSnapshot,
                       EffectsLoopCardConfigurations = FxLoopCardController.CurrentSnapshot,
                       BlacklightCardConfigurations = BlacklightController.CurrentSnapshot,
                       OfflineDanteDevicesSettings = OfflineDanteDevicesSnapshotter.CurrentSnapshot,

                   };
        }

        /// <summary>
        /// True only for a thread that is between the add and the finally-removal in ApplyMemento.
        /// </summary>
        public override bool IsOnMementoApplyingThread => m_ApplyingThreadIds.Contains(Thread.CurrentThread.ManagedThreadId);

        protected override void ApplyMemento(ProjectMemento projectMemento)
        {
            var applyingThreadId = Thread.CurrentThread.ManagedThreadId;
            try
            {
                // The check stops a thread ID from being added twice.
                if (!m_ApplyingThreadIds.Contains(applyingThreadId))
                {
                    m_ApplyingThreadIds.Add(applyingThreadId);
                }

                // The cast throws InvalidCastException if the base passes a memento of any other
                // type.
                var memento = (Memento)projectMemento;

                var internalIOSettings = memento.InternalIOSettings;
                // A null section is skipped, so a project without it leaves the current internal
                // I/O configuration unchanged.
                if (internalIOSettings != null)
                {
                    Trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "Loading internal I/O settings from project.");

                    // A failed load throws at once, so the later sections are not attempted, and
                    // the finally block still clears the thread ID.
                    if (!InternalIODriver.LoadSnapshot(internalIOSettings))
                    {
                        throw new InvalidOperationException("Failed to load internal I/O configuration.");
                    }
                }

                var localMadiCardConfigurations = memento.LocalMadiCardConfigurations;
                if (localMadiCardConfigurations != null)
                {
                    Trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "Loading local MADI card configurations from project.");

                    // The local MADI load follows the same rule: skipped when null, and it throws
                    // on failure.
                    if (!LocalMadiCardController.LoadSnapshot(localMadiCardConfigurations))
                    {
                        throw new InvalidOperationException("Failed to load MADI configuration.");
                        
                    }
                }

                var fxLoopCardConfigurations = memento.EffectsLoopCardConfigurations;
                if (fxLoopCardConfigurations != null)
                {
                    Trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "Loading FX Loop card configurations from project.");

                    // The FX loop cards load after local MADI; a failure stops the Blacklight and
                    // Dante loads.
                    if (!FxLoopCardController.LoadSnapshot(fxLoopCardConfigurations))
                    {
                        throw new InvalidOperationException("Failed to load Fx Loop configuration.");
                    }
                    
                }

                var blacklightCardConfigurations = memento.BlacklightCardConfigurations;
                if (blacklightCardConfigurations != null)
                {
                    Trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "Loading Blacklight configuration from project.");

                    // The Blacklight load runs only after the internal, MADI and FX loop sections
                    // loaded or were skipped.
                    if (!BlacklightController.LoadSnapshot(blacklightCardConfigurations))
                    {
                        throw new InvalidOperationException("Failed to load Blacklight configuration.");
                    }

                }

                var offlineDevices = memento.OfflineDanteDevicesSettings;
                if (offlineDevices != null)
                {
                    Trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "Loading offline Dante devices from project.");

                    // Offline Dante devices load last, matching their last place in
                    // SnapshotableComponents.
                    if (!OfflineDanteDevicesSnapshotter.LoadSnapshot(offlineDevices))
                    {
                        throw new InvalidOperationException("Failed to load offline Dante devices configuration.");
                    }
                }
            }
            finally
            {
                // Runs on both normal return and exception, so IsOnMementoApplyingThread becomes
                // false for this thread once the apply ends.
                m_ApplyingThreadIds.Remove(applyingThreadId);
            }
        }
    }
}
