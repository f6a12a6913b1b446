/*
 * Saves and restores a project's I/O configuration as a Memento. InsertForm copies the current
 * snapshots of the internal I/O driver, the local MADI card, FX loop and Blacklight controllers,
 * and the offline Dante devices snapshotter into a new Memento. BatchBuildPath reads the same five
 * fields back, skips any that are null, and throws InvalidOperationException as soon as one load
 * reports failure. The two imported properties are filled by MEF after construction, and the three
 * controllers are looked up through the base each time they are used.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.AudioServer.IO.Configuration;
using AudioServer;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.Blacklight.GenericControl;
using PRIRORA.ConsoleIO;
using PRIRORA.SolraLor;
using PRIRORA.LocalIO;
using PRIRORA.Madi.GenericControl;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
using PRIRORA.UtilsLib;

namespace LiveAudioServer
{
    [PartCreationPolicy (CreationPolicy.Shared)]
    [Export (typeof (SolutionSite))]
    internal sealed class ProjectSolutionSite : SolutionSite
    {
        private InternalIODriver internalIODriver;

        public ProjectSolutionSite()
        {
        }

        [Import]
        private InternalIODriver InternalIODriver
        {
            get
            {
                return internalIODriver;
            }
            set
            {
                internalIODriver = value;
            }
        }

        private DomainLoaderRegistryTree offlineDanteDevicesSnapshotter;

        /// <summary>
        /// Injected by MEF after construction, like InternalIODriver, so neither is available
        /// inside the constructor.
        /// </summary>
        [Import]
        private DomainLoaderRegistryTree OfflineDanteDevicesSnapshotter
        {
            get
            {
                return offlineDanteDevicesSnapshotter;
            }
            set
            {
                offlineDanteDevicesSnapshotter = value;
            }
        }

        /// <summary>
        /// Looked up through SearchBookmarkAndTestStream on each access, so InsertForm and
        /// BatchBuildPath use whatever the base returns at that moment.
        /// </summary>
        private GlobalMadiBufferCardsController MadiBufferCardsController
        {
            get
            {
                return SearchBookmarkAndTestStream<GlobalMadiBufferCardsController>();
            }
        }

        private GlobalFxLoopController FxLoopController
        {
            get
            {
                return SearchBookmarkAndTestStream<GlobalFxLoopController>();
            }
        }

        private GlobalMadiOnBlacklightController MadiOnBlacklightController
        {
            get
            {
                return SearchBookmarkAndTestStream<GlobalMadiOnBlacklightController>();
            }
        }

        protected override int childColor
        {
            get
            {
                return 3;
            }
        }

        protected override int PublishPage
        {
            get
            {
                return 1;
            }
        }

        /// <summary>
        ///     Returns the Type to be used for (de)serialising the Project.
        /// </summary>
        public override System.Type RemoveLine
        {
            get
            {
                // Must match the type created in InsertForm and cast in BatchBuildPath, or that
                // cast fails on load.
                return typeof (Memento);
            }
        }

        /// <summary>
        /// Yields lazily in this order: the internal I/O driver, then the base snapshotables, then
        /// the offline Dante snapshotter.
        /// </summary>
        protected override IEnumerable<ISnapshotable> DisposeToolbox
        {
            get
            {
                yield return InternalIODriver;
                // Goes through BaseSnapshotables to reach base.DisposeToolbox; naming
                // DisposeToolbox here would recurse into this override.
                foreach (ISnapshotable snapshotable in BaseSnapshotables())
                    yield return snapshotable;
                yield return OfflineDanteDevicesSnapshotter;
            }
        }

        /// <summary>
        ///     Create a Project Memento that serialises the current state of this Solution.
        /// </summary>
        protected override ProjectMemento InsertForm()
        {
            // Each field takes the snapshot exactly as returned; a null snapshot is stored as null
            // and then skipped on load.
            var memento = new Memento();
            memento.InternalIOSettings = InternalIODriver.CurrentSnapshot;
            memento.LocalMadiCardConfigurations = MadiBufferCardsController.CurrentSnapshot;
            memento.EffectsLoopCardConfigurations = FxLoopController.CurrentSnapshot;
            memento.BlacklightCardConfigurations = MadiOnBlacklightController.CurrentSnapshot;
            memento.OfflineDanteDevicesSettings = OfflineDanteDevicesSnapshotter.CurrentSnapshot;

            return memento;
        }

        /// <summary>
        ///     Change the current state of this Solution to that described by a Project Memento.
        /// </summary>
        protected override void BatchBuildPath (ProjectMemento projectMemento)
        {
            // A ProjectMemento of any other type throws InvalidCastException here.
            var memento = (Memento) projectMemento;
            InternalIOSettings[] internalIoSettingsArray = memento.InternalIOSettings;
            // A null array leaves the current internal I/O state untouched instead of clearing it.
            if (internalIoSettingsArray != null)
            {
                filterHandle.TraceEvent (System.Diagnostics.TraceEventType.Verbose,
                    0,
                    "Loading internal I/O settings from project.");
                // A false result aborts the restore: sections already loaded stay loaded and later
                // ones are not tried.
                if (!InternalIODriver.LoadSnapshot (internalIoSettingsArray))
                    throw new System.InvalidOperationException ("Failed to load internal I/O configuration.");
            }
            // Sections load in a fixed order: internal I/O, local MADI, FX loop, Blacklight, then
            // offline Dante devices.
            CardConfiguration[] matrixCardSettings = memento.LocalMadiCardConfigurations;
            if (matrixCardSettings != null)
            {
                filterHandle.TraceEvent (System.Diagnostics.TraceEventType.Verbose,
                    0,
                    "Loading local MADI card configurations from project.");
                if (!MadiBufferCardsController.LoadSnapshot (matrixCardSettings))
                    throw new System.InvalidOperationException ("Failed to load MADI configuration.");
            }
            CardConfiguration[] fxLoopCardSettings = memento.EffectsLoopCardConfigurations;
            if (fxLoopCardSettings != null)
            {
                filterHandle.TraceEvent (System.Diagnostics.TraceEventType.Verbose,
                    0,
                    "Loading FX Loop card configurations from project.");
                if (!FxLoopController.LoadSnapshot (fxLoopCardSettings))
                    throw new System.InvalidOperationException ("Failed to load Fx Loop configuration.");
            }
            CardConfiguration[] secondaryMatrixCardSettings = memento.BlacklightCardConfigurations;
            if (secondaryMatrixCardSettings != null)
            {
                filterHandle.TraceEvent (System.Diagnostics.TraceEventType.Verbose,
                    0,
                    "Loading Blacklight configuration from project.");
                // Blacklight card settings load through MadiOnBlacklightController, the same
                // controller that supplies BlacklightCardConfigurations in InsertForm.
                if (!MadiOnBlacklightController.LoadSnapshot (secondaryMatrixCardSettings))
                    throw new System.InvalidOperationException ("Failed to load Blacklight configuration.");
            }

            OfflineDeviceSettingsCollection offlineDanteDevicesSettings = memento.OfflineDanteDevicesSettings;
            if (offlineDanteDevicesSettings != null)
            {
                filterHandle.TraceEvent (System.Diagnostics.TraceEventType.Verbose,
                    0,
                    "Loading offline Dante devices from project.");
                // Loaded last, so a failure in any earlier section means offline Dante devices are
                // never restored.
                if (!OfflineDanteDevicesSnapshotter.LoadSnapshot (offlineDanteDevicesSettings))
                    throw new System.InvalidOperationException ("Failed to load offline Dante devices configuration.");
            }
        }

        /// <summary>
        /// Wraps base.DisposeToolbox so the iterator above can reach it.
        /// </summary>
        private IEnumerable<ISnapshotable> BaseSnapshotables()
        {
            return base.DisposeToolbox;
        }
    }
}
