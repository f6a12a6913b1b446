/*
 * Publishes the internal I/O card's firmware version to displays as a one-entry version list. It
 * sends once at construction and again whenever the driver reports a change in fitted state or
 * firmware version, and both events lead to the same UpdateVersion.
 */
using System;
using PRIRORA.NetworkTypes;
using PRIRORA.IOCard;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.LocalIO;

namespace LocalIO.GenericControl
{
    sealed class FirmwareVersionAssignerFunction : OutputOnlyAssignerFunction
    {
        public FirmwareVersionAssignerFunction(int cardNumber, CardDriver cardDriver)
            : base("Firmware", AssignerRegularity.PerInternalIO, cardNumber, 0, DisplayAs.DisplayAsVersionData, null)
        {
            this.cardDriver = cardDriver;
			this.cardNumber = cardNumber;

            this.cardDriver.IsFittedChanged += this.OnIsFittedChanged;
            this.cardDriver.FirmwareVersionChanged += this.OnFirmwareVersionChanged;

            UpdateVersion();
        }

		private void OnIsFittedChanged(object sender, EventArgs e)
        {
            UpdateVersion();
        }

        private void OnFirmwareVersionChanged(object sender, EventArgs e)
        {
            UpdateVersion();
        }

        private void UpdateVersion()
        {
			// An unfitted card sends nothing, so displays keep whatever version was last sent.
			if (!cardDriver.IsFitted)
			{
		        return;
			}

            var firmwareUpdater = RouterCardHost.DspDriver.IoFirmwareUpdater;

            // The single entry wraps the driver's current FirmwareVersion under the label Internal
            // I/O for this card number.
            var versions = new VersionData[]
				{
					firmwareUpdater.VersionDataBuilder.Get023VersionData(
						new VersionedComponentInfo("Internal I/O", cardDriver.FirmwareVersion, cardNumber, 0, true), cardNumber)
				};

            this.SendToDisplays(new VersionListValueEventArgs(versions));
		}

		private readonly CardDriver cardDriver;
		private readonly int cardNumber;
    }
}
