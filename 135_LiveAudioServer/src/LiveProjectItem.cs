/*
 * A live project item is exported under the ProjectItem contract; it declares version 3.1 and uses
 * Memento as its saved form. BuildMemento reads the current snapshot of five sources into one
 * Memento: the internal I/O driver, the local MADI, FX loop and Blacklight controllers, and the
 * offline Dante snapshotter. ApplyMemento casts the memento back and loads each non-null section
 * in that same order. It throws InvalidOperationException when a load returns false, so sections
 * already loaded stay applied and later ones are skipped. The driver and snapshotter come from MEF
 * property imports, while each controller is fetched through the base GetController on every
 * access.
 */
using PRIRORA.AudioServer.IO;
using PRIRORA.AudioServer.IO.Configuration;
using PRIRORA.Blacklight.GenericControl;
using PRIRORA.ConsoleIO;
using PRIRORA.SolraLor;
using PRIRORA.LocalIO;
using PRIRORA.Madi.GenericControl;
using PRIRORA.NetworkTypes;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;

namespace LiveAudioServer
{
    [Export(typeof(ProjectItem))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class LiveProjectItem : ProjectItem
    {
        #region Private Fields

        /// <summary>
        /// This field and the next are set only by MEF through the private import properties below.
        /// They stay null until composition finishes, so every member that uses them depends on
        /// composition being done.
        /// </summary>
        private InternalIODriver _internalIODriver;
        private OfflineDanteDevicesSnapshotter _offlineDanteDevicesSnapshotter;

        #endregion

        #region MEF

        [Import]
        private InternalIODriver InternalIODriver
        {
            get { return _internalIODriver; }
            set { _internalIODriver = value; }
        }

        [Import]
        private OfflineDanteDevicesSnapshotter OfflineDanteDevicesSnapshotter
        {
            get { return _offlineDanteDevicesSnapshotter; }
            set { _offlineDanteDevicesSnapshotter = value; }
        }

        #endregion

        #region Device Controllers

        #region AD/DA

        /// <summary>
        /// No controller is cached: each access calls GetController again, and the type argument
        /// chooses which controller comes back.
        /// </summary>
        GlobalMadiBufferCardsController LocalMadi
        {
            get { return GetController<GlobalMadiBufferCardsController>(); }
        }

        #endregion

        #region FX Loop

        GlobalFxLoopController FxLoopIO
        {
            get { return GetController<GlobalFxLoopController>(); }
        }

        #endregion

        #region Blacklight

        GlobalMadiOnBlacklightController BlacklightMadiIO
        {
            get { return GetController<GlobalMadiOnBlacklightController>(); }
        }

        #endregion

        #endregion

        #region ProjectItem

        /// <summary>
        /// Together with CurrentMinorVersion this gives the item version 3.1.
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
        /// This must stay the concrete type that BuildMemento creates and ApplyMemento casts to;
        /// otherwise the cast in ApplyMemento throws.
        /// </summary>
        public override Type ProjectMementoType
        {
            get { return typeof(Memento); }
        }

        /// <summary>
        /// Gets all currently held snapshotables.
        /// </summary>
        protected override IEnumerable<ISnapshotable> SnapshotableComponents
        {
            // The iterator is lazy, so the imports are read only when a caller enumerates, not
            // when the property is read. The order is internal I/O first, then the base
            // components, then offline Dante devices last. The three card controllers are not
            // yielded directly here.
            get
            {
                // Internal IO.
                yield return InternalIODriver;

                // Base components.
                foreach (var snapshotable in base.SnapshotableComponents)
                    yield return snapshotable;

                // Offline Dante devices.
                yield return OfflineDanteDevicesSnapshotter;
            }
        }

        /// <summary>
        /// Each source's CurrentSnapshot is read once, and the objects are stored by reference. For
        /// example, OfflineDanteDevicesSettings is the exporter's own Settings collection.
        /// </summary>
        protected override ProjectMemento BuildMemento()
        {
            var projectMemento = new Memento
            {
                InternalIOSettings = InternalIODriver.CurrentSnapshot,
                LocalMadiCardConfigurations = LocalMadi.CurrentSnapshot,
                EffectsLoopCardConfigurations = FxLoopIO.CurrentSnapshot,
                BlacklightCardConfigurations = BlacklightMadiIO.CurrentSnapshot,
                OfflineDanteDevicesSettings = OfflineDanteDevicesSnapshotter.CurrentSnapshot
            };

            return projectMemento;
        }

        protected override void ApplyMemento(ProjectMemento projectMemento)
        {
            // A memento of another type makes this cast throw InvalidCastException. A null memento
            // passes the cast, and then the first property read throws NullReferenceException.
            var memento = (Memento)projectMemento;

            #region Load Internal IO Configuration

            var internalIOConfiguration = memento.InternalIOSettings;

            // memento should not be null... we'll ignore if it is.
            if (internalIOConfiguration != null)
            {
                Trace.TraceEvent(TraceEventType.Verbose, 0, "Loading internal I/O settings from project.");

                // A false return stops the whole load at this section. Sections after it are not
                // applied.
                if (!InternalIODriver.LoadSnapshot(internalIOConfiguration))
                    throw new InvalidOperationException("Failed to load internal I/O configuration.");
            }

            #region Load MADI configuration.

            // Load local MADI.
            var madiConfiguration = memento.LocalMadiCardConfigurations;

            // memento should not be null... we'll ignore if it is.
            if (madiConfiguration != null)
            {
                Trace.TraceEvent(TraceEventType.Verbose, 0, "Loading local MADI card configurations from project.");

                if (!LocalMadi.LoadSnapshot(madiConfiguration))
                    throw new InvalidOperationException("Failed to load MADI configuration.");
            }

            #endregion

            #region Load FX Loop configuration.

            // Load FX Loop.
            var fxLoopConfigurations = memento.EffectsLoopCardConfigurations;

            // memento should not be null... we'll ignore if it is.
            if (fxLoopConfigurations != null)
            {
                Trace.TraceEvent(TraceEventType.Verbose, 0, "Loading FX Loop card configurations from project.");

                if (!FxLoopIO.LoadSnapshot(fxLoopConfigurations))
                    throw new InvalidOperationException("Failed to load Fx Loop configuration.");
            }

            #endregion

            #region Load Blacklight configuration

            // Blacklight.
            var blacklightConfigurations = memento.BlacklightCardConfigurations;

            // memento should not be null... we'll ignore if it is.
            if (blacklightConfigurations != null)
            {
                Trace.TraceEvent(TraceEventType.Verbose, 0, "Loading Blacklight configuration from project.");

                if (!BlacklightMadiIO.LoadSnapshot(blacklightConfigurations))
                    throw new InvalidOperationException("Failed to load Blacklight configuration.");
            }

            #endregion

            #region Load Offline Dante device configurations

            // Offline Dante Devices.
            var offlineDanteDeviceConfigurations = memento.OfflineDanteDevicesSettings;

            // OfflineDanteDevicesSnapshotter.LoadSnapshot returns true on every path, so failures
            // here come as exceptions from its applicator rather than from this throw.
            if (offlineDanteDeviceConfigurations != null)
            {
                Trace.TraceEvent(TraceEventType.Verbose, 0, "Loading offline Dante devices from project.");

                if (!OfflineDanteDevicesSnapshotter.LoadSnapshot(offlineDanteDeviceConfigurations))
                    throw new InvalidOperationException("Failed to load offline Dante devices configuration.");
            }

            #endregion

            #endregion
        }

        #endregion
    }
}
