/*
 * Saves and restores four hardware configurations as one Memento for a shared context provider.
 * DisconnectBookmark builds a new Memento from the CurrentSnapshot of the internal I/O driver and
 * of the MADI, FX loop and Blacklight controllers, all three resolved through DetachActivator on
 * each access. ExitStream restores them in that same order and skips any array that is null.
 * ProcessToolbox puts the internal driver ahead of the base class's snapshotables.
 */
#region

using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using AudioServer;
using PRIRORA.AudioServer.IO.Configuration;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.ConsoleIO;
using PRIRORA.SolraLor;
using PRIRORA.LocalIO;
using PRIRORA.Madi.GenericControl;
using PRIRORA.NetworkTypes.IODevice;

#endregion

namespace LiveAudioServer
{
	[Export(typeof(ContextProvider))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class MenuItemTokenServerLayout : ContextProvider
	{
		public MenuItemTokenServerLayout()
		{
		}

		/// <summary>
		/// Filled by MEF property injection and null until composition sets it.
		/// </summary>
		[Import]
		private PRIRORA.LocalIO.InternalIODriver InternalIODriver
		{
			get;
			set;
		}

		private GlobalMadiBufferCardsController MadiController
		{
			get
			{
				return DetachActivator<GlobalMadiBufferCardsController>();
			}
		}

		private GlobalFxLoopController FxLoopController
		{
			get
			{
				return DetachActivator<GlobalFxLoopController>();
			}
		}

		private PRIRORA.Blacklight.GenericControl.GlobalMadiOnBlacklightController BlacklightController
		{
			get
			{
				return DetachActivator<PRIRORA.Blacklight.GenericControl.GlobalMadiOnBlacklightController>();
			}
		}

		/// <summary>
		/// Yields the internal driver first and then each item from the base property; the base
		/// property is reached through GetBaseSnapshotables instead of being read directly inside
		/// the iterator.
		/// </summary>
		protected override IEnumerable<ISnapshotable> ProcessToolbox
		{
			get
			{
				yield return InternalIODriver;

				foreach(ISnapshotable current in GetBaseSnapshotables())
				{
					yield return current;
				}
			}
		}

		/// <summary>
		/// Each call returns a fresh Memento, so successive bookmarks share no container object.
		/// </summary>
		protected override Memento DisconnectBookmark()
		{
			Memento projection = new Memento();

			projection.InternalIOSettings = InternalIODriver.CurrentSnapshot;
			projection.LocalMadiCardConfigurations = MadiController.CurrentSnapshot;
			projection.EffectsLoopCardConfigurations = FxLoopController.CurrentSnapshot;
			projection.BlacklightCardConfigurations = BlacklightController.CurrentSnapshot;

			return projection;
		}

		/// <summary>
		/// A null array leaves that component's current configuration as it is, so a memento
		/// missing some sections restores only the sections it has.
		/// </summary>
		protected override void ExitStream(Memento memento)
		{
			InternalIOSettings[] internalIOSettings = memento.InternalIOSettings;
			if(internalIOSettings != null)
			{
				syncObjectList.TraceEvent(TraceEventType.Verbose, 0, "Loading internal I/O settings from project.");
				if(!InternalIODriver.LoadSnapshot(internalIOSettings))
				{
					// A failed load throws at once: components restored earlier stay loaded, and
					// those that come later are not attempted.
					throw new System.InvalidOperationException("Failed to load internal I/O configuration.");
				}
			}

			CardConfiguration[] localMadiCardConfigurations = memento.LocalMadiCardConfigurations;
			if(localMadiCardConfigurations != null)
			{
				syncObjectList.TraceEvent(TraceEventType.Verbose, 0, "Loading local MADI card configurations from project.");
				if(!MadiController.LoadSnapshot(localMadiCardConfigurations))
				{
					throw new System.InvalidOperationException("Failed to load MADI configuration.");
				}
			}

			CardConfiguration[] effectsLoopCardConfigurations = memento.EffectsLoopCardConfigurations;
			if(effectsLoopCardConfigurations != null)
			{
				syncObjectList.TraceEvent(TraceEventType.Verbose, 0, "Loading FX Loop card configurations from project.");
				if(!FxLoopController.LoadSnapshot(effectsLoopCardConfigurations))
				{
					throw new System.InvalidOperationException("Failed to load Fx Loop configuration.");
				}
			}

			CardConfiguration[] blacklightCardConfigurations = memento.BlacklightCardConfigurations;
			if(blacklightCardConfigurations != null)
			{
				syncObjectList.TraceEvent(TraceEventType.Verbose, 0, "Loading Blacklight configuration from project.");
				if(!BlacklightController.LoadSnapshot(blacklightCardConfigurations))
				{
					throw new System.InvalidOperationException("Failed to load Blacklight configuration.");
				}
			}
		}

		/// <summary>
		/// Exposes the base class's snapshotables for use in the ProcessToolbox iterator.
		/// </summary>
		private IEnumerable<ISnapshotable> GetBaseSnapshotables()
		{
			return base.ProcessToolbox;
		}
	}
}
