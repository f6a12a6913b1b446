/*
 * Saves and restores the audio server's I/O configuration as part of a project, exported through
 * MEF as a shared ProjectItem. BuildMemento gathers the current snapshots of the internal I/O
 * driver, the local MADI buffer-card, FX loop and Blacklight controllers, and the offline Dante
 * devices snapshotter into one Memento. ApplyMemento loads them back in that same order. While a
 * memento is being applied, the applying thread's id sits in a locked list, so
 * IsOnMementoApplyingThread can report this to code running on that thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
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

namespace LiveAudioServer
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(ProjectItem))]
    internal sealed class ToolboxEditorGroupAttribute : ProjectItem
    {
        /// <summary>
        /// Holds the managed thread ids of threads currently inside ApplyMemento, and also serves
        /// as the lock object for every read and write of itself.
        /// </summary>
        private readonly List<int> keywordsHandleAndpropStoreLength = new List<int>();
       
        public ToolboxEditorGroupAttribute()
        {
        }

        [Import]
        private InternalIODriver InternalIODriver { get; set; }

        [Import]
        private SelectionContextGroupAttribute OfflineDanteDevicesSnapshotter { get; set; }

        private GlobalMadiBufferCardsController CleanDatabaseAndClearServer { get { return GetController<GlobalMadiBufferCardsController>(); } }

        private GlobalFxLoopController SelectConfigAndClearServer { get { return GetController<GlobalFxLoopController>(); } }
    
        private GlobalMadiOnBlacklightController HideAddinAndClearServer { get { return GetController<GlobalMadiOnBlacklightController>(); } }

        protected override int CurrentMajorVersion { get { return 3; } }

        protected override int CurrentMinorVersion { get { return 1; } }

        public override Type ProjectMementoType { get { return typeof (Memento); } }
        
        /// <summary>
        /// Yields the internal driver first, then every component from the base list, and the
        /// offline devices snapshotter last.
        /// </summary>
        protected override IEnumerable<ISnapshotable> SnapshotableComponents
        {
            get
            {
                yield return InternalIODriver;
                foreach (ISnapshotable snapshotable in base.SnapshotableComponents)
                { yield return snapshotable; }
                yield return OfflineDanteDevicesSnapshotter;
            }
        }

        /// <summary>
        /// Each property takes the CurrentSnapshot of one component, and ApplyMemento reads the
        /// same five sections back.
        /// </summary>
        protected override ProjectMemento BuildMemento()
        {
            return new Memento
            {
                InternalIOSettings = InternalIODriver.CurrentSnapshot,
                LocalMadiCardConfigurations = CleanDatabaseAndClearServer.CurrentSnapshot,
                EffectsLoopCardConfigurations = SelectConfigAndClearServer.CurrentSnapshot,
                BlacklightCardConfigurations = HideAddinAndClearServer.CurrentSnapshot,
                OfflineDanteDevicesSettings = OfflineDanteDevicesSnapshotter.CurrentSnapshot
            };
        }
        
        public override bool IsOnMementoApplyingThread
        {
            // Reads under the lock because ApplyMemento may add or remove ids from another thread
            // at the same time.
            get { lock (keywordsHandleAndpropStoreLength) { return keywordsHandleAndpropStoreLength.Contains(Thread.CurrentThread.ManagedThreadId); } }
        }
        
        protected override void ApplyMemento(ProjectMemento projectMemento)
        {
            // The id is recorded before any loading, so code called on this thread during
            // LoadSnapshot sees IsOnMementoApplyingThread as true.
            int currentTreadId = Thread.CurrentThread.ManagedThreadId;
            try
            {
                lock (keywordsHandleAndpropStoreLength)
                {
                    // The id is added only once, so a nested call on the same thread removes it
                    // when the inner call finishes.
                    if(false == keywordsHandleAndpropStoreLength.Contains(currentTreadId))
                    {
                        keywordsHandleAndpropStoreLength.Add(currentTreadId);
                    }
                }

                // Throws InvalidCastException if the memento is not of the Memento type named by
                // ProjectMementoType.
                Memento memento = (Memento)projectMemento;

                // Each section is optional: a null section is skipped, and that component keeps
                // its current state.
                if (null != memento.InternalIOSettings)
                {
                    Trace.TraceEvent(TraceEventType.Verbose, 0, "Loading internal I/O settings from project.");
                    // A failed load throws at once, so later sections are not loaded while
                    // sections loaded earlier stay applied.
                    if (false == InternalIODriver.LoadSnapshot(memento.InternalIOSettings))
                    {
                        throw new InvalidOperationException("Failed to load internal I/O configuration.");
                    }
                }

                if (null != memento.LocalMadiCardConfigurations)
                {
                    Trace.TraceEvent(TraceEventType.Verbose, 0, "Loading local MADI card configurations from project.");
                    if (false == CleanDatabaseAndClearServer.LoadSnapshot(memento.LocalMadiCardConfigurations))
                    {
                        throw new InvalidOperationException("Failed to load MADI configuration.");
                    }
                }

                if (null != memento.EffectsLoopCardConfigurations)
                {
                    Trace.TraceEvent(TraceEventType.Verbose, 0, "Loading FX Loop card configurations from project.");
                    if (false == SelectConfigAndClearServer.LoadSnapshot(memento.EffectsLoopCardConfigurations))
                    {
                        throw new InvalidOperationException("Failed to load Fx Loop configuration.");
                    }
                }

                if (null != memento.BlacklightCardConfigurations)
                {
                    Trace.TraceEvent(TraceEventType.Verbose, 0, "Loading Blacklight configuration from project.");
                    if (false == HideAddinAndClearServer.LoadSnapshot(memento.BlacklightCardConfigurations))
                    {
                        throw new InvalidOperationException("Failed to load Blacklight configuration.");
                    }
                }

                if (null != memento.OfflineDanteDevicesSettings)
                {
                    Trace.TraceEvent(TraceEventType.Verbose, 0, "Loading offline Dante devices from project.");
                    if (false == OfflineDanteDevicesSnapshotter.LoadSnapshot(memento.OfflineDanteDevicesSettings))
                    {
                        throw new InvalidOperationException("Failed to load offline Dante devices configuration.");
                    }
                }
            }
            finally
            {
                // Runs both on success and on any exception, so the thread is not left marked as
                // applying once the method exits.
                lock (keywordsHandleAndpropStoreLength) { keywordsHandleAndpropStoreLength.Remove(currentTreadId); }
            }
        }
    }
}
