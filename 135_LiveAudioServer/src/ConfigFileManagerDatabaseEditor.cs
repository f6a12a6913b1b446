/*
 * Saves and restores a project's I/O configuration, and keeps redundancy forced on for MADI ports
 * while the sample rate is 96 kHz. The first class gathers snapshots from the internal I/O driver,
 * three card controllers and an offline device snapshotter into one Memento. It loads them back in
 * a fixed order and records which threads are currently applying a memento. The second class
 * listens to a bulk I/O family controller and pushes a computed flag to every primary MADI port's
 * redundancy function whenever the sample rate changes or snapshot data is cleared.
 */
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
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.LocalIO;
using PRIRORA.Madi.GenericControl;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
using PRIRORA.UtilsLib;
using Memento = PRIRORA.AudioServer.IO.Configuration.Memento;

namespace LiveAudioServer
{
    /// <summary>
    /// Exported as a shared part, so every importer of ProjectItem gets this one instance and its
    /// single thread list.
    /// </summary>
    [Export(typeof (ProjectItem))]
    [PartCreationPolicy(CreationPolicy.Shared)]
	sealed class PluginInfoDatabaseEditor : ProjectItem
	{
        /// <summary>
        /// Holds the managed thread IDs currently inside ApplyMemento. It is a plain List, and every
        /// access to it is made under a lock on the list itself.
        /// </summary>
        private readonly List<int> mCurrentOptions = new List<int>();

        [Import]
        private InternalIODriver InternalIODriver { get; set; }

        [Import]
        private ConfigSerializerDatabaseEditor OfflineDanteDevicesSnapshotter { get; set; }

        public PluginInfoDatabaseEditor()
	    {
	    }

	    /// <summary>
	    /// Each of these three properties calls GetController on every access rather than caching
	    /// the controller.
	    /// </summary>
	    private GlobalMadiBufferCardsController BuildProject { get { return GetController<GlobalMadiBufferCardsController>(); } }
		private GlobalFxLoopController FreeOutline { get { return GetController<GlobalFxLoopController>(); } }
	    private GlobalMadiOnBlacklightController AttachControl { get { return GetController<GlobalMadiOnBlacklightController>(); } }

		/// <summary>
		/// Together these report project format version 3.1 to the base class.
		/// </summary>
		protected override int CurrentMajorVersion { get { return 3; } }
		protected override int CurrentMinorVersion { get { return 1; } }

	    public override Type ProjectMementoType { get { return typeof (Memento); } }

	    /// <summary>
	    /// Yields the internal I/O driver first, then every component the base class supplies, then
	    /// the offline device snapshotter. The sequence is rebuilt lazily on each enumeration.
	    /// </summary>
	    protected override IEnumerable<ISnapshotable> SnapshotableComponents
	    {
	        get
	        {
	            yield return InternalIODriver;

	            foreach (var snapshotter in base.SnapshotableComponents)
	            {
	                yield return snapshotter;
	            }

				yield return OfflineDanteDevicesSnapshotter;
	        }
	    }

	    /// <summary>
	    /// Reads CurrentSnapshot from each of the five components at call time. The section names
	    /// set here are the ones ApplyMemento reads back.
	    /// </summary>
	    protected override PRIRORA.NetworkTypes.ProjectMemento BuildMemento()
	    {
            var result = new Memento
            {
                InternalIOSettings = InternalIODriver.CurrentSnapshot,
                LocalMadiCardConfigurations = BuildProject.CurrentSnapshot,
                EffectsLoopCardConfigurations = FreeOutline.CurrentSnapshot,
                BlacklightCardConfigurations = AttachControl.CurrentSnapshot,
				OfflineDanteDevicesSettings = OfflineDanteDevicesSnapshotter.CurrentSnapshot,
            };

            return result;
	    }

	    /// <summary>
	    /// True only while the calling thread is inside ApplyMemento, which lets callers tell
	    /// whether the current change comes from a memento being applied.
	    /// </summary>
	    public override bool IsOnMementoApplyingThread
	    {
	        get
	        {
	            lock (mCurrentOptions) { return mCurrentOptions.Contains(Thread.CurrentThread.ManagedThreadId); }
	        }
	    }

	    /// <summary>
	    /// Loads the sections in a fixed order: internal I/O, local MADI cards, effects loop cards,
	    /// the third card controller, then offline devices. A null section is skipped and leaves
	    /// that component as it is. A failed load throws InvalidOperationException at once, and
	    /// sections already loaded stay loaded.
	    /// </summary>
	    protected override void ApplyMemento(PRIRORA.NetworkTypes.ProjectMemento projectMemento)
		{
            var id = Thread.CurrentThread.ManagedThreadId;

            try
            {
                // Registers this thread so that IsOnMementoApplyingThread returns true for it. The
                // Contains check keeps a single entry even if the thread is already listed.
                lock (mCurrentOptions)
                {
                    if (!mCurrentOptions.Contains(id))
                    {
                        mCurrentOptions.Add(id);
                    }
                }

                // Throws InvalidCastException for any other memento type, and the finally block
                // still unregisters the thread.
                var m = (Memento) projectMemento;

                var internalIOSettings = m.InternalIOSettings;

                if (internalIOSettings != null)
                {
                    Trace.TraceEvent(TraceEventType.Verbose, 0, "Loading internal I/O settings from project.");
                    if (!InternalIODriver.LoadSnapshot(internalIOSettings))
                    {
                        throw new InvalidOperationException("Failed to load internal I/O configuration.");
                    }
                }

                var localMadiCardConfigurations = m.LocalMadiCardConfigurations;

                if (localMadiCardConfigurations != null)
                {
                    Trace.TraceEvent(TraceEventType.Verbose, 0, "Loading local MADI card configurations from project.");
                    if (!BuildProject.LoadSnapshot(localMadiCardConfigurations))
                    {
                        throw new InvalidOperationException("Failed to load MADI configuration.");
                    }
                }

                var effectsLoopCardConfigurations = m.EffectsLoopCardConfigurations;

                if (effectsLoopCardConfigurations != null)
                {
                    Trace.TraceEvent(TraceEventType.Verbose, 0, "Loading FX Loop card configurations from project.");
                    if (!FreeOutline.LoadSnapshot(effectsLoopCardConfigurations))
                    {
                        throw new InvalidOperationException("Failed to load Fx Loop configuration.");
                    }
                }

                var blacklightCardConfigurations = m.BlacklightCardConfigurations;

                if (blacklightCardConfigurations != null)
                {
                    Trace.TraceEvent(TraceEventType.Verbose, 0, "Loading Blacklight configuration from project.");
                    if (!AttachControl.LoadSnapshot(blacklightCardConfigurations))
                    {
                        throw new InvalidOperationException("Failed to load Blacklight configuration.");
                    }
                }

				var offlineDanteDeviceSettingsCollection = m.OfflineDanteDevicesSettings;

		        if (offlineDanteDeviceSettingsCollection != null)
		        {
					Trace.TraceEvent(TraceEventType.Verbose, 0, "Loading offline Dante devices from project.");
					if (!OfflineDanteDevicesSnapshotter.LoadSnapshot(offlineDanteDeviceSettingsCollection))
					{
						throw new InvalidOperationException("Failed to load offline Dante devices configuration.");
					}
		        }
            }
            finally
            {
                // Runs on success and on any exception, so a failed load does not leave the thread
                // marked as applying.
                lock (mCurrentOptions) { mCurrentOptions.Remove(id); }
            }
        }
	}

    /// <summary>
    /// Keeps redundancy forcing on every primary MADI port of the given bulk I/O family controller
    /// in step with that controller's sample rate.
    /// </summary>
    public class DockingPaneStreamDatabaseEditor
    {
        private readonly BulkIOFamilyController mLocalMadiPortFunctionFamily;

        /// <summary>
        /// Backing field of RemoveBookmark, holding the last flag pushed to the ports.
        /// </summary>
        private bool reasonCountAndfirstLog;

        /// <summary>
        /// Last sample rate seen. It is taken from the console at construction and then from
        /// SampleRateChanged events.
        /// </summary>
        private SampleRate lastNamesAndfirstLog;

        /// <summary>
        /// Asserts a non-null controller and a known console sample rate, since the next lines read
        /// both.
        /// </summary>
        public DockingPaneStreamDatabaseEditor(BulkIOFamilyController localMadiPortFunctionFamily)
        {
            PriroraAssert.Assert(localMadiPortFunctionFamily != null);
            PriroraAssert.Assert(ConsoleSampleRateStatus.Instance.SampleRate.HasValue);

            mLocalMadiPortFunctionFamily = localMadiPortFunctionFamily;
            lastNamesAndfirstLog = ConsoleSampleRateStatus.Instance.SampleRate.Value;
            // Setting the flag here already pushes it to the ports, before any event handler is
            // attached.
            RemoveBookmark = DeployDatabase();
            mLocalMadiPortFunctionFamily.SampleRateChanged += DeleteDomain;
            mLocalMadiPortFunctionFamily.ClearedSnapshotData += RemoveDialog;
        }

        /// <summary>
        /// Returns true only for Rate96K, so a stored 96 kHz rate turns forcing on and any other
        /// rate turns it off.
        /// </summary>
        private bool DeployDatabase()
        {
            return lastNamesAndfirstLog == SampleRate.Rate96K;
        }
        public BulkIOFamilyController InsertOptions { get { return mLocalMadiPortFunctionFamily; } }

        /// <summary>
        /// Flattens the primary MADI ports of every port range controller into their redundancy
        /// functions. It is evaluated afresh on each enumeration, so the ports present at push time
        /// are the ones updated.
        /// </summary>
        private IEnumerable<PRIRORA.BulkIO.GenericControl.Functions.RedundancyEnabledStateFunction> DisconnectOptions
        {
            get
            {
                return mLocalMadiPortFunctionFamily.MadiPortRangeControllers.SelectMany(
                    a => a.PrimaryMadiPortControllers.Select(p => p.RedundancyEnabledStateFunction));
            }
        }

        public bool RemoveBookmark
        {
            get { return reasonCountAndfirstLog; }
            // Pushes the value to the ports even when it has not changed, which is how a cleared
            // snapshot gets the forcing reapplied.
            protected set
            {
                reasonCountAndfirstLog = value;
                JoinAspect();
            }
        }

        /// <summary>
        /// Recomputes the flag from the stored rate. It is virtual, so a subclass can change what a
        /// rate change does.
        /// </summary>
        public virtual void PublishConnection()
        {
            RemoveBookmark = DeployDatabase();
        }

        protected void JoinAspect()
        {
            foreach (var redundancyEnabledStateFunction in DisconnectOptions)
            {
                redundancyEnabledStateFunction.ForcingRedundancyOn = RemoveBookmark;
            }
        }

        /// <summary>
        /// Stores the new rate before recomputing, because PublishConnection reads the stored
        /// field. Swapping these two lines would use the old rate.
        /// </summary>
        private void DeleteDomain(object sender, SampleRateEventArgs eventArgs)
        {
            lastNamesAndfirstLog = eventArgs.SampleRate;
            PublishConnection();
        }

        /// <summary>
        /// After snapshot data is cleared, recomputes the flag from the stored rate and writes it
        /// to the ports again.
        /// </summary>
        private void RemoveDialog(object sender, EventArgs eventArgs)
        {
            RemoveBookmark = DeployDatabase();
        }
    } 
}
