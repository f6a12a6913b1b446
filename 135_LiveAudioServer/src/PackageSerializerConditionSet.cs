/*
 * Saves and restores the server's project state as a Memento built from five snapshots: internal
 * I/O, local MADI cards, FX loop cards, Blacklight cards and offline Dante devices. BuildMemento
 * reads the current snapshot of each source. ApplyMemento loads each snapshot the memento carries
 * in that same order and throws at the first load that reports failure. While ApplyMemento runs,
 * the calling thread's id is kept in applyingThreadIds, so IsOnMementoApplyingThread can tell code
 * reached from inside a restore apart from ordinary calls.
 */
namespace LiveAudioServer
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Diagnostics;
    using System.Linq;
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

    /// <summary>
    /// A shared creation policy means MEF gives every importer one instance, so the applying-thread
    /// list is common to all users.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof (ProjectItem))]
    internal sealed class PackageSerializerConditionSet : ProjectItem
    {

        /// <summary>
        /// Holds the managed ids of threads currently inside ApplyMemento, for
        /// IsOnMementoApplyingThread. Every access to the list is done under a lock on the list.
        /// </summary>
        private List<int> applyingThreadIds = new List<int>();

        public PackageSerializerConditionSet()
            : base()
        {
        }

        [Import]
        private InternalIODriver InternalIODriver { get; set; }

        private GlobalMadiBufferCardsController MadiBufferCardsController
        {
            get { return base.GetController<GlobalMadiBufferCardsController>(); }
        }

        private PRIRORA.ConsoleIO.GlobalFxLoopController FxLoopController
        {
            get { return base.GetController<PRIRORA.ConsoleIO.GlobalFxLoopController>(); }
        }

        private GlobalMadiOnBlacklightController MadiOnBlacklightController
        {
            get { return base.GetController<GlobalMadiOnBlacklightController>(); }
        }

        /// <summary>
        /// Supplies both the snapshot and the LoadSnapshot call for the offline Dante devices
        /// section of the memento.
        /// </summary>
        [Import]
        private ToolboxDesignerConditionSet OfflineDanteDevicesSnapshotter { get; set; }

        protected override int CurrentMajorVersion
        {
            get { return 3; }
        }

        protected override int CurrentMinorVersion
        {
            get { return 1; }
        }

        /// <summary>
        /// ApplyMemento casts its argument to Memento, so the base class must hand it objects of
        /// the type reported here.
        /// </summary>
        public override Type ProjectMementoType
        {
            get { return typeof (Memento); }
        }

        /// <summary>
        /// Internal I/O comes first, then the components contributed by the base class, then the
        /// offline Dante devices.
        /// </summary>
        protected override IEnumerable<ISnapshotable> SnapshotableComponents
        {
            get
            {
                yield return this.InternalIODriver;
                foreach (var seralizableMonitorComponent in base.SnapshotableComponents)
                {
                    yield return seralizableMonitorComponent;
                }
                yield return this.OfflineDanteDevicesSnapshotter;
            }
        }

        /// <summary>
        /// The MADI, FX loop and Blacklight controllers are resolved through GetController at this
        /// moment, and each contributes its CurrentSnapshot at the time of the call.
        /// </summary>
        protected override ProjectMemento BuildMemento()
        {
            return new Memento
            {
                InternalIOSettings = this.InternalIODriver.CurrentSnapshot,
                LocalMadiCardConfigurations = this.MadiBufferCardsController.CurrentSnapshot,
                EffectsLoopCardConfigurations = this.FxLoopController.CurrentSnapshot,
                BlacklightCardConfigurations = this.MadiOnBlacklightController.CurrentSnapshot,
                OfflineDanteDevicesSettings = this.OfflineDanteDevicesSnapshotter.CurrentSnapshot
            };
        }

        /// <summary>
        /// Takes the same lock as ApplyMemento, so the answer matches the list at that instant for
        /// the calling thread only.
        /// </summary>
        public override bool IsOnMementoApplyingThread
        {
            get { lock (this.applyingThreadIds) { return this.applyingThreadIds.Contains(Thread.CurrentThread.ManagedThreadId); } }
        }

        protected override void ApplyMemento(ProjectMemento projectMemento)
        {
            // The id is captured before the try so that the finally block removes exactly the id
            // that was added.
            var threadId = Thread.CurrentThread.ManagedThreadId;
            try
            {
                lock (this.applyingThreadIds)
                {
                    // The Contains check keeps at most one entry per thread in the list.
                    if (!this.applyingThreadIds.Contains(threadId))
                    {
                        this.applyingThreadIds.Add(threadId);
                    }
                }

                // A memento of any other type throws InvalidCastException here, and the finally
                // block still runs.
                var memento = (Memento) projectMemento;

                // A null section is skipped, and that component keeps whatever state it already
                // had.
                var internalIOSnapshot = memento.InternalIOSettings;
                if (internalIOSnapshot != null)
                {
                    Trace.TraceEvent(TraceEventType.Verbose, 0, "Loading internal I/O settings from project.");
                    // If a load fails, the snapshots already loaded stay applied and the later
                    // sections are not attempted.
                    if (!this.InternalIODriver.LoadSnapshot(internalIOSnapshot))
                    {
                        throw new InvalidOperationException("Failed to load internal I/O configuration.");
                    }
                }

                var localMadiConfigurations = memento.LocalMadiCardConfigurations;
                if (localMadiConfigurations != null)
                {
                    Trace.TraceEvent(TraceEventType.Verbose, 0,
                        "Loading local MADI card configurations from project.");
                    if (!this.MadiBufferCardsController.LoadSnapshot(localMadiConfigurations))
                    {
                        throw new InvalidOperationException("Failed to load MADI configuration.");
                    }
                }

                var effectsLoopCardConfigurations = memento.EffectsLoopCardConfigurations;
                if (effectsLoopCardConfigurations != null)
                {
                    Trace.TraceEvent(TraceEventType.Verbose, 0, "Loading FX Loop card configurations from project.");
                    if (!this.FxLoopController.LoadSnapshot(effectsLoopCardConfigurations))
                    {
                        throw new InvalidOperationException("Failed to load Fx Loop configuration.");
                    }
                }

                var blCardConfig = memento.BlacklightCardConfigurations;
                if (blCardConfig != null)
                {
                    Trace.TraceEvent(TraceEventType.Verbose, 0, "Loading Blacklight configuration from project.");
                    if (!this.MadiOnBlacklightController.LoadSnapshot(blCardConfig))
                    {
                        throw new InvalidOperationException("Failed to load Blacklight configuration.");
                    }
                }

                var offlineDanteDeviceCollection = memento.OfflineDanteDevicesSettings;
                if (offlineDanteDeviceCollection != null)
                {
                    Trace.TraceEvent(TraceEventType.Verbose, 0,
                        "Loading offline Dante devices from project.");
                    if (!this.OfflineDanteDevicesSnapshotter.LoadSnapshot(offlineDanteDeviceCollection))
                    {
                        throw new InvalidOperationException(
                            "Failed to load offline Dante devices configuration.");
                    }
                }
            }
            finally
            {
                // Runs on success and on any exception, so a thread is not left marked as applying
                // after the restore ends.
                lock (this.applyingThreadIds)
                {
                    this.applyingThreadIds.Remove(threadId);
                }
            }
        }
    }
}
