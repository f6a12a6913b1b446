/*
 * Reconfigures the server's I/O for the current system model. The override picks per-model flags
 * and an availability table, then refreshes internal I/O names, re-associates ports with host
 * ranges on both MADI controllers, marks each port available or not, and switches the sync card
 * I/O. Availability is pushed through one connection-status setter per regularity.
 * ConfigurableRegularities and GetConnectionStatusSetter must therefore cover the same three
 * regularities, or the lookup throws.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.AudioServer.IO;
using PRIRORA.Madi.GenericControl;
using PRIRORA.AudioServer.SystemCapabilities;
using PRIRORA.Blacklight.GenericControl;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.LocalIO;
using PRIRORA.NetworkTypes;
using PRIRORA.SyncCardAdapterLib;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Composition;

namespace LiveAudioServer
{
	[Export(typeof (IServerBootstrapComponent))]
	internal class IOModelConfigurator : SystemModelMonitor, IServerBootstrapComponent
	{
		[Import]
		private InternalIODriver InternalIODriver { get; set; }

		/// <summary>
		/// Fetched through GetGlobalIOController on each access; nothing is cached in this class.
		/// </summary>
		private GlobalMadiBufferCardsController MadiBufferCardsController
		{
			get { return GetGlobalIOController<GlobalMadiBufferCardsController>(); }
		}

		private GlobalMadiOnBlacklightController MadiOnBlacklightController
		{
			get { return GetGlobalIOController<GlobalMadiOnBlacklightController>(); }
		}

		protected override void UpdateConfigurationAccordingToModel()
		{
			switch (Singleton<SystemModel>.Instance.CurrentModel)
			{
				// For this model the current I/O configuration is left untouched, and none of the
				// steps below run.
				case Model.L500ExpansionNoFxLoop:
					return;
				// L100 differs from L200 and L300 only in its availability table and in turning
				// sync card I/O off. L500World and L500Plus instead pass true to the name refresh
				// and to both port associations.
				case Model.L100:
					InternalIODriver.RefreshIONames(false);
					MadiBufferCardsController.ConfigureAssociationsBetweenPortsAndHostRanges(false);
					MadiOnBlacklightController.ConfigureAssociationsBetweenPortsAndHostRanges(false);
					ApplyIOAvailability(Singleton<SystemCapabilitiesManager>.Instance.L100IOAvailability);
					ConfigureSyncCardIO(false);
					return;
				case Model.L200:
					InternalIODriver.RefreshIONames(false);
					MadiBufferCardsController.ConfigureAssociationsBetweenPortsAndHostRanges(false);
					MadiOnBlacklightController.ConfigureAssociationsBetweenPortsAndHostRanges(false);
					ApplyIOAvailability(Singleton<SystemCapabilitiesManager>.Instance.L200IOAvailability);
					ConfigureSyncCardIO(true);
					return;
				case Model.L300:
					InternalIODriver.RefreshIONames(false);
					MadiBufferCardsController.ConfigureAssociationsBetweenPortsAndHostRanges(false);
					MadiOnBlacklightController.ConfigureAssociationsBetweenPortsAndHostRanges(false);
					ApplyIOAvailability(Singleton<SystemCapabilitiesManager>.Instance.L300IOAvailability);
					ConfigureSyncCardIO(true);
					return;
				case Model.L500World:
					InternalIODriver.RefreshIONames(true);
					MadiBufferCardsController.ConfigureAssociationsBetweenPortsAndHostRanges(true);
					MadiOnBlacklightController.ConfigureAssociationsBetweenPortsAndHostRanges(true);
					ApplyIOAvailability(Singleton<SystemCapabilitiesManager>.Instance.L500IOAvailability);
					ConfigureSyncCardIO(true);
					return;
				case Model.L500Plus:
					InternalIODriver.RefreshIONames(true);
					MadiBufferCardsController.ConfigureAssociationsBetweenPortsAndHostRanges(true);
					MadiOnBlacklightController.ConfigureAssociationsBetweenPortsAndHostRanges(true);
					ApplyIOAvailability(Singleton<SystemCapabilitiesManager>.Instance.L500PlusIOAvailability);
					ConfigureSyncCardIO(true);
					return;
				// Any other model value throws ArgumentOutOfRangeException before any I/O step
				// runs.
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		private void ApplyIOAvailability(IoAvailability ioAvailability)
		{
			foreach (AssignerRegularity regularity in ConfigurableRegularities)
			{
				ISetsConnectionStatus<int> setConnectionStatus = GetConnectionStatusSetter(regularity);
				// The setter index is num - 1, so regular 1 of LocalMadi is written to index 0 and
				// regular 8 to index 7.
				foreach (int num in AssignerRegularityHelper.AllRegulars(regularity))
				{
					bool availability = ioAvailability.GetAvailability(regularity, num);
					setConnectionStatus.SetConnectionStatus(num - 1, availability);
				}
			}
		}

		private static void ConfigureSyncCardIO(bool enabled)
		{
			Singleton<SyncCardAdapterManager>.Instance.ConfigureAllSyncCardIO(enabled);
		}

		public static IEnumerable<AssignerRegularity> ConfigurableRegularities
		{
			get
			{
				yield return AssignerRegularity.InternalIO;
				yield return AssignerRegularity.LocalMadi;
				yield return AssignerRegularity.BlacklightMadi;
			}
		}

		/// <summary>
		/// Returns the same driver and controller instances that the configuration steps above use,
		/// so availability lands on the objects whose ports were just associated.
		/// </summary>
		public ISetsConnectionStatus<int> GetConnectionStatusSetter(AssignerRegularity regularity)
		{
			switch (regularity)
			{
				case AssignerRegularity.InternalIO:
					return InternalIODriver;
				case AssignerRegularity.LocalMadi:
					return MadiBufferCardsController;
				case AssignerRegularity.BlacklightMadi:
					return MadiOnBlacklightController;
				default:
					throw new ArgumentException("Invalid regularity", "regularity");
			}
		}
	}
}
