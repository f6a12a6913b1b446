/*
 * Saves and restores the I/O configuration section of a project as a version 3.1 memento.
 * BuildMemento collects the current snapshot of the internal I/O driver, three global controllers
 * and the offline Dante devices snapshotter. ApplyMemento loads each non-null section back in that
 * same order and throws on the first load that fails. While an apply is running, the thread's
 * managed ID is recorded, so IsOnMementoApplyingThread returns true for code it calls on that
 * thread.
 */
namespace LiveAudioServer {
	using System.Collections.Generic;
	using System.ComponentModel.Composition;
	using System.Diagnostics;
	using System.Threading;
	using PRIRORA.AudioServer.IO;
	using PRIRORA.LocalIO;
	using PRIRORA.SolraLor;
	using PRIRORA.NetworkTypes;
	using PRIRORA.Madi.GenericControl;
	using PRIRORA.ConsoleIO;
	using PRIRORA.Blacklight.GenericControl;

	/// <summary>
	/// The shared creation policy gives one instance per MEF container.
	/// </summary>
	[Export(typeof(ProjectItem))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	sealed class TemplateTableActivityQueue : ProjectItem
	{
		[Import]
		InternalIODriver InternalIODriver { get; set; }

		[Import]
		SymbolSetActivityQueue OfflineDanteDevicesSnapshotter { get; set; }

		List<int> mementoApplyingThreadIds = new List<int>();
		/// <summary>
		/// Each access looks the controller up again through GetController; none of the three is
		/// cached.
		/// </summary>
		GlobalMadiBufferCardsController MadiBufferCardsController { get { return GetController<GlobalMadiBufferCardsController>(); } }
		GlobalFxLoopController FxLoopController { get { return GetController<GlobalFxLoopController>(); } }
		GlobalMadiOnBlacklightController MadiOnBlacklightController { get { return GetController<GlobalMadiOnBlacklightController>(); } }

		protected override int CurrentMajorVersion
		{
			get { return 3; }
		}

		protected override int CurrentMinorVersion
		{
			get { return 1; }
		}

		public override System.Type ProjectMementoType
		{
			get { return typeof(PRIRORA.AudioServer.IO.Configuration.Memento); }
		}

		/// <summary>
		/// Yields the internal I/O driver first, then the base components, and the offline Dante
		/// snapshotter last.
		/// </summary>
		protected override IEnumerable<ISnapshotable> SnapshotableComponents
		{
			get
			{
				yield return InternalIODriver;
				foreach (var component in base.SnapshotableComponents)
				{
					yield return component;
				}
				yield return OfflineDanteDevicesSnapshotter;
			}
		}

		protected override ProjectMemento BuildMemento()
		{
			return new PRIRORA.AudioServer.IO.Configuration.Memento
			{
				InternalIOSettings = InternalIODriver.CurrentSnapshot,
				LocalMadiCardConfigurations = MadiBufferCardsController.CurrentSnapshot,
				EffectsLoopCardConfigurations = FxLoopController.CurrentSnapshot,
				BlacklightCardConfigurations = MadiOnBlacklightController.CurrentSnapshot,
				OfflineDanteDevicesSettings = OfflineDanteDevicesSnapshotter.CurrentSnapshot,
			};
		}

		public override bool IsOnMementoApplyingThread
		{
			get { return mementoApplyingThreadIds.Contains(Thread.CurrentThread.ManagedThreadId); }
		}

		protected override void ApplyMemento(ProjectMemento projectMemento)
		{
			var managedThreadId = Thread.CurrentThread.ManagedThreadId;

			try
			{
				// A nested call on the same thread adds no second entry, and its finally block
				// removes the only one.
				if (!mementoApplyingThreadIds.Contains(managedThreadId))
				{
					mementoApplyingThreadIds.Add(managedThreadId);
				}

				// A memento of any other type makes this cast throw InvalidCastException;
				// ProjectMementoType names the expected type.
				var memento = (PRIRORA.AudioServer.IO.Configuration.Memento)projectMemento;

				var input = memento.InternalIOSettings;
				// A null section skips that component's LoadSnapshot call.
				if (input != null)
				{
					Trace.TraceEvent(TraceEventType.Verbose, 0, "Loading internal I/O settings from project.");
					// A false result stops the apply with InvalidOperationException; sections
					// loaded before it are not undone here.
					if (!InternalIODriver.LoadSnapshot(input))
					{
						throw new System.InvalidOperationException("Failed to load internal I/O configuration.");
					}
				}

				var madiConfig = memento.LocalMadiCardConfigurations;
				if (madiConfig != null)
				{
					Trace.TraceEvent(TraceEventType.Verbose, 0, "Loading local MADI card configurations from project.");
					if (!MadiBufferCardsController.LoadSnapshot(madiConfig))
					{
						throw new System.InvalidOperationException("Failed to load MADI configuration.");
					}
				}

				var effectsLoopConfig = memento.EffectsLoopCardConfigurations;
				if (effectsLoopConfig != null)
				{
					Trace.TraceEvent(TraceEventType.Verbose, 0, "Loading FX Loop card configurations from project.");
					if (!FxLoopController.LoadSnapshot(effectsLoopConfig))
					{
						throw new System.InvalidOperationException("Failed to load Fx Loop configuration.");
					}
				}

				var blacklightConfig = memento.BlacklightCardConfigurations;
				if (blacklightConfig != null)
				{
					Trace.TraceEvent(TraceEventType.Verbose, 0, "Loading Blacklight configuration from project.");
					if (!MadiOnBlacklightController.LoadSnapshot(blacklightConfig))
					{
						throw new System.InvalidOperationException("Failed to load Blacklight configuration.");
					}
				}

				var offlineDanteDevicesSettings = memento.OfflineDanteDevicesSettings;
				if (offlineDanteDevicesSettings != null)
				{
					Trace.TraceEvent(TraceEventType.Verbose, 0, "Loading offline Dante devices from project.");

					if (!OfflineDanteDevicesSnapshotter.LoadSnapshot(offlineDanteDevicesSettings))
					{
						throw new System.InvalidOperationException("Failed to load offline Dante devices configuration.");
					}
				}
			}
			finally 
			{
				// Runs on success and on any exception, so the thread ID does not remain in the
				// list.
				mementoApplyingThreadIds.Remove(managedThreadId);
			}
		}
	}
}
