/*
 * Builds a project memento from five snapshots: internal I/O, MADI buffer cards, FX loop cards,
 * MADI-on-Blacklight cards and offline Dante devices. It applies a memento by loading each
 * non-null section in that same order and stops with an exception at the first section that fails
 * to load. During an apply, the current managed thread ID is kept in a locked list, which lets
 * IsOnMementoApplyingThread report whether the caller is inside an apply. The internal driver and
 * the Dante snapshotter come from MEF property imports, and the card controllers are looked up
 * from the base class on each access.
 */
namespace LiveAudioServer
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Diagnostics;
    using System.Threading;
    using PRIRORA.AudioServer.IO;
    using PRIRORA.AudioServer.IO.Configuration;
    using PRIRORA.BulkIO.GenericControl;
    using PRIRORA.ConsoleIO;
    using PRIRORA.SolraLor;
    using PRIRORA.LocalIO;
    using PRIRORA.Madi.GenericControl;
    using PRIRORA.Blacklight.GenericControl;
    using PRIRORA.NetworkTypes;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Live implementation of ProjectItem.
    ///
    /// Generates and applies memento for the entire live console.
    /// </summary>
    [Export(typeof(ProjectItem))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class ViewTableDirectoryManager : ProjectItem
    {
        /// <summary>
        /// Set by the import on InternalIODriver; BuildMemento, ApplyMemento and
        /// SnapshotableComponents read the field directly.
        /// </summary>
        private InternalIODriver internalIODriver;
        private AssemblyDirectoryManager offlineDanteDevicesSnapshotter;
        /// <summary>
        /// Managed IDs of threads currently inside ApplyMemento; every read and write locks on the
        /// list itself.
        /// </summary>
        private readonly List<int> applyingThreadIds = new List<int>();

        public ViewTableDirectoryManager()
        {
            
        }

        [Import]
        private InternalIODriver InternalIODriver
        {
            get { return internalIODriver; }
            set { internalIODriver = value; }
        }

        [Import]
        private AssemblyDirectoryManager OfflineDanteDevicesSnapshotter
        {
            get { return offlineDanteDevicesSnapshotter; }
            set { offlineDanteDevicesSnapshotter = value; }
        }

        private GlobalMadiBufferCardsController MadiBufferCardsController
        {
            get { return GetController<GlobalMadiBufferCardsController>(); }
        }

        private GlobalFxLoopController FxLoopController
        {
            get { return GetController<GlobalFxLoopController>(); }
        }

        private GlobalMadiOnBlacklightController MadiOnBlacklightController
        {
            get { return GetController<GlobalMadiOnBlacklightController>(); }
        }

        /// <summary>
        /// Major and minor parts returned to the base class as the current memento format, 3.1.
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
            get { return typeof(Memento); }
        }

        /// <summary>
        /// Internal driver first, then the base class's components, then the Dante snapshotter
        /// last.
        /// </summary>
        protected override IEnumerable<ISnapshotable> SnapshotableComponents
        {
            get
            {
                yield return internalIODriver;
                foreach (var item in base.SnapshotableComponents)
                {
                    yield return item;
                }
                yield return offlineDanteDevicesSnapshotter;
            }
        }

        /// <summary>
        /// Queries all controllers to generate their current snapshot
        /// generates a Memento from all those snapshots for a whole console project
        /// </summary>
        /// 
        /// <returns>The memento to save into the users project file</returns>
        protected override ProjectMemento BuildMemento()
        {
            // Each section is read from its component's CurrentSnapshot at build time, so the
            // memento reflects the state at the moment of this call.
            return new Memento
            {
            	InternalIOSettings = internalIODriver.CurrentSnapshot,
				LocalMadiCardConfigurations = MadiBufferCardsController.CurrentSnapshot,
				EffectsLoopCardConfigurations = FxLoopController.CurrentSnapshot,
                BlacklightCardConfigurations = MadiOnBlacklightController.CurrentSnapshot,
                OfflineDanteDevicesSettings = offlineDanteDevicesSnapshotter.CurrentSnapshot
			};
        }

        /// <summary>
        /// True only when the calling thread is, at this moment, between the add and the remove in
        /// ApplyMemento.
        /// </summary>
        public override bool IsOnMementoApplyingThread
        {
            get
            {
                lock (applyingThreadIds)
                {
                    return applyingThreadIds.Contains(Thread.CurrentThread.ManagedThreadId);
                }
            }
        }

        /**
         * <summary>
         * Apply the passed in Memento to this system.
         * Tell all the components to load their snapshots from the memento.
         * </summary>
         */
        protected override void ApplyMemento(ProjectMemento projectMemento)
        {
            // Captured before the try so that the finally block removes exactly this ID.
            int threadId = Thread.CurrentThread.ManagedThreadId;
            try
            {
                lock (applyingThreadIds)
                {
                    // Adds the ID only if it is absent, so the list holds each thread at most
                    // once.
                    if (!applyingThreadIds.Contains(threadId))
                    {
                        applyingThreadIds.Add(threadId);
                    }
                }
                // A memento of a different ProjectMemento subtype makes this cast throw; that
                // happens inside the try, so the thread ID is still removed.
                var memento = (Memento)projectMemento;
                var internalIoSettings = memento.InternalIOSettings;
                // A null section is skipped, and that component keeps its current configuration.
                if (internalIoSettings != null)
                {
                    Trace.TraceEvent(TraceEventType.Verbose, 0, "Loading internal I/O settings from project.");

                    if (!internalIODriver.LoadSnapshot(internalIoSettings))
                    {
                        // An exception here stops the remaining sections, while sections loaded
                        // earlier stay applied.
                        throw new InvalidOperationException("Failed to load internal I/O configuration.");
                    }
                }

                var localMadiCardConfiguration = memento.LocalMadiCardConfigurations;
                if (localMadiCardConfiguration != null)
                {
                    Trace.TraceEvent(TraceEventType.Verbose, 0, "Loading local MADI card configurations from project.");

                	if (!MadiBufferCardsController.LoadSnapshot(localMadiCardConfiguration))
                	{
                		throw new InvalidOperationException("Failed to load MADI configuration.");
                	}
                }

                var effectsLoopCardMemento = memento.EffectsLoopCardConfigurations;
                if (effectsLoopCardMemento != null)
                {
                    Trace.TraceEvent(TraceEventType.Verbose, 0, "Loading FX Loop card configurations from project.");

                    if (!FxLoopController.LoadSnapshot(effectsLoopCardMemento))
                    {
                        throw new InvalidOperationException("Failed to load Fx Loop configuration.");
                    }
                }

                var blacklightCardMemento = memento.BlacklightCardConfigurations;
                if (blacklightCardMemento != null)
                {
                    Trace.TraceEvent(TraceEventType.Verbose, 0, "Loading Blacklight configuration from project.");

                    if (!MadiOnBlacklightController.LoadSnapshot(blacklightCardMemento))
                    {
                        throw new InvalidOperationException("Failed to load Blacklight configuration.");
                    }
                }

                var offlineDanteDevicesSnapshot = memento.OfflineDanteDevicesSettings;
                if (offlineDanteDevicesSnapshot != null)
                {
                    Trace.TraceEvent(TraceEventType.Verbose, 0, "Loading offline Dante devices from project.");
                    if (!offlineDanteDevicesSnapshotter.LoadSnapshot(offlineDanteDevicesSnapshot))
                    {
                        throw new InvalidOperationException("Failed to load offline Dante devices configuration.");
                    }
                }
            }
            finally
            {
                // Runs after a normal finish and after any exception, so the thread is never left
                // marked as applying.
                lock (applyingThreadIds)
                {
                    applyingThreadIds.Remove(threadId);
                }
            }
        }
    }
}
