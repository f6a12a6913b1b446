/*
 * Publishes the card's firmware version to displays as a one-entry version list. The constructor
 * subscribes to the card's changed and initialized events and sends once at once; each event sends
 * again. Nothing is sent while card.CheckMenu is false.
 */
using System;
using PRIRORA.NetworkTypes;
using PRIRORA.IODevice;
using IOCard;
using SolraLor.GenericControl;

namespace LocalIO
{
	internal sealed class ActivatorTypeServerLayout : PackageEventArgsServerLayout
	{
		private readonly TextFileTokenServerLayout card;
		private readonly int index;
		
		public ActivatorTypeServerLayout(int index, TextFileTokenServerLayout card)
			: base("Firmware", AssignerRegularity.Blackout, index, 0, DisplayAs.EmbeddedDevice, null)
		{
			this.card = card;
			this.index = index;
			card.activeKeywords += OnCardChanged;
			card.generatorInitialized += OnCardInitialized;
			SendVersions();
		}

		private void OnCardChanged(object sender, EventArgs e)
		{
			SendVersions();
		}

		private void OnCardInitialized(object sender, EventArgs e)
		{
			SendVersions();
		}

		private void SendVersions()
		{
			// Returning early here is harmless: either card event calls this method again, so a
			// version missed now is sent once the card reports in.
			if (!card.CheckMenu)
				return;

			var selectionConverter = SymbolStackServerLayout.DetachDockingPane.RemoveEmulator;

			var versionData = new[]
												{
													selectionConverter.DisconnectAspect.Get023VersionData(new VersionedComponentInfo("Internal I/O", card.FirmwareVersion, index, 0, true), index)
												};

			SendToDisplays(new VersionListValueEventArgs(versionData));
		}
	}
}
