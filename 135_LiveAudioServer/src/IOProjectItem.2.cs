/*
 * Saves and restores a project's I/O configuration as a versioned memento. BuildMemento collects
 * the current snapshots of the internal I/O driver, three bulk I/O family controllers and the
 * offline device resolver. ApplyMemento loads each section back in that same order. While a
 * memento is being applied, the calling thread's managed id is recorded, so
 * IsOnMementoApplyingThread returns true only for calls made on that thread during the load.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using PRIRORA.AudioServer.IO;
using PRIRORA.AudioServer.IO.Configuration;
using PRIRORA.Madi.GenericControl;
using PRIRORA.Blacklight.GenericControl;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.ConsoleIO;
using PRIRORA.SolraLor;
using PRIRORA.LocalIO;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace LiveAudioServer
{
	[Export(typeof (ProjectItem))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class IOProjectItem : ProjectItem
	{
		[Import]
		private InternalIODriver InternalIODriver { get; set; }

		[Import]
		private ReferenceCollectionMemoryResolver OfflineDanteDevicesSnapshotter { get; set; }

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
		/// Together with CurrentMinorVersion, this gives 3.1 as the format version this item
		/// reports as current.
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
		/// The order is fixed: the internal I/O driver comes first, then whatever the base class
		/// supplies, and the offline device resolver last.
		/// </summary>
		protected override IEnumerable<ISnapshotable> SnapshotableComponents
		{
			get
			{
				yield return InternalIODriver;
				foreach (var snapshotableComponent in base.SnapshotableComponents)
				{
					yield return snapshotableComponent;
				}
				yield return OfflineDanteDevicesSnapshotter;
			}
		}

		protected override ProjectMemento BuildMemento()
		{
			// Each controller is cast to BulkIOFamilyController to reach CurrentSnapshot. A
			// section that is null here is skipped when the memento is applied.
			return new Memento
			{
				InternalIOSettings = InternalIODriver.CurrentSnapshot,
				LocalMadiCardConfigurations = ((BulkIOFamilyController) MadiBufferCardsController).CurrentSnapshot,
				EffectsLoopCardConfigurations = ((BulkIOFamilyController) FxLoopController).CurrentSnapshot,
				BlacklightCardConfigurations = ((BulkIOFamilyController) MadiOnBlacklightController).CurrentSnapshot,
				OfflineDanteDevicesSettings = OfflineDanteDevicesSnapshotter.CurrentSnapshot
			};
		}

		private readonly List<int> applyingThreadIds = new List<int>();

		public override bool IsOnMementoApplyingThread
		{
			get { return applyingThreadIds.Contains(Thread.CurrentThread.ManagedThreadId); }
		}

		protected override void ApplyMemento(ProjectMemento projectMemento)
		{
			var managedThreadId = Thread.CurrentThread.ManagedThreadId;
			try
			{
				// The id is added only once, so a nested apply on the same thread does not create
				// a duplicate entry.
				if (!applyingThreadIds.Contains(managedThreadId))
				{
					applyingThreadIds.Add(managedThreadId);
				}
				// The cast throws InvalidCastException if the base passes a memento of another
				// type.
				var memento = (Memento) projectMemento;
				var internalIOSettings = memento.InternalIOSettings;
				// A null section is skipped, and that component keeps its current state.
				if (internalIOSettings != null)
				{
					ProjectItem.Trace.TraceEvent(TraceEventType.Verbose, 0, "Loading internal I/O settings from project.");
					if (!InternalIODriver.LoadSnapshot(internalIOSettings))
					{
						// Any failed load aborts the rest. Sections already loaded above stay
						// applied, and later ones are not attempted.
						throw new InvalidOperationException("Failed to load internal I/O configuration.");
					}
				}
				var localMadiCardConfigurations = memento.LocalMadiCardConfigurations;
				if (localMadiCardConfigurations != null)
				{
					ProjectItem.Trace.TraceEvent(TraceEventType.Verbose, 0, "Loading local MADI card configurations from project.");
					if (!((BulkIOFamilyController) MadiBufferCardsController).LoadSnapshot(localMadiCardConfigurations))
					{
						throw new InvalidOperationException("Failed to load MADI configuration.");
					}
				}
				var effectsLoopCardConfigurations = memento.EffectsLoopCardConfigurations;
				if (effectsLoopCardConfigurations != null)
				{
					ProjectItem.Trace.TraceEvent(TraceEventType.Verbose, 0, "Loading FX Loop card configurations from project.");
					if (!((BulkIOFamilyController) FxLoopController).LoadSnapshot(effectsLoopCardConfigurations))
					{
						throw new InvalidOperationException("Failed to load Fx Loop configuration.");
					}
				}
				var blacklightCardConfigurations = memento.BlacklightCardConfigurations;
				if (blacklightCardConfigurations != null)
				{
					ProjectItem.Trace.TraceEvent(TraceEventType.Verbose, 0, "Loading Blacklight configuration from project.");
					if (!((BulkIOFamilyController) MadiOnBlacklightController).LoadSnapshot(blacklightCardConfigurations))
					{
						throw new InvalidOperationException("Failed to load Blacklight configuration.");
					}
				}
				var offlineDanteDevicesSettings = memento.OfflineDanteDevicesSettings;
				// Casting to object makes this a reference null check, which bypasses any equality
				// operator the settings type may overload.
				if ((object) offlineDanteDevicesSettings != null)
				{
					ProjectItem.Trace.TraceEvent(TraceEventType.Verbose, 0, "Loading offline Dante devices from project.");
					if (!OfflineDanteDevicesSnapshotter.LoadSnapshot(offlineDanteDevicesSettings))
					{
						throw new InvalidOperationException("Failed to load offline Dante devices configuration.");
					}
				}
			}
			finally
			{
				// Runs on success and on every exception, so a failed load does not leave this
				// thread reported as applying.
				applyingThreadIds.Remove(managedThreadId);
			}
		}
	}
}
