/*
 * Publishes the firmware version of a card's hosted IO to displays. It sends once on construction
 * and again whenever the driver reports a change in fitted state or firmware version. Each send
 * builds one VersionData entry through the DSP driver's firmware updater. The entry carries the
 * label "Internal I/O", the driver's current firmware version and this card number.
 */
using System;
using PRIRORA.AudioEngineLib.IO;
using PRIRORA.IOCard;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.LocalIO;
using PRIRORA.NetworkTypes;

namespace LocalIO.GenericControl
{
    internal sealed class FirmwareVersionFunction : OutputOnlyAssignerFunction
    {
        public FirmwareVersionFunction(int cardNumber, CardDriver cardDriver) : base("Firmware", AssignerRegularity.Mediocre, cardNumber, 0, DisplayAs.Versions, null)
        {
            this.cardDriver = cardDriver;
            this.cardNumber = cardNumber;
            // Both handlers are attached before the first send, so changes raised after this point
            // are reported.
            this.cardDriver.IsFittedChanged += this.OnIsFittedChanged;
            this.cardDriver.FirmwareVersionChanged += this.OnFirmwareVersionChanged;
            this.SendVersions();
        }

        private void OnIsFittedChanged(object sender, EventArgs e)
        {
            this.SendVersions();
        }

        private void OnFirmwareVersionChanged(object sender, EventArgs e)
        {
            this.SendVersions();
        }

        private void SendVersions()
        {
            // While the card is not fitted nothing is sent, so a change to unfitted produces no
            // message.
            if (!this.cardDriver.IsFitted)
            {
                return;
            }
            IOFirmwareUpdater ioFirmwareUpdater = RouterCardHost.DspDriver.IoFirmwareUpdater;
            VersionData[] value = new VersionData[]
            {
                ioFirmwareUpdater.VersionDataBuilder.Get023VersionData(new VersionedComponentInfo("Internal I/O", this.cardDriver.FirmwareVersion, this.cardNumber, 0, true), this.cardNumber)
            };
            this.SendToDisplays(new VersionListValueEventArgs(value));
        }

        private readonly CardDriver cardDriver;

        private readonly int cardNumber;
    }
}
