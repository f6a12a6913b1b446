/*
 * Publishes the hosted I/O card's firmware version to the displays as a one-entry version list. It
 * sends at construction and again whenever the card's fitted state or firmware version changes.
 */
using PRIRORA.IOCard;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.LocalIO;
using PRIRORA.NetworkTypes;

namespace LocalIO.GenericControl
{
    /// <summary>
    /// Exports IO firmware to a listing expected by the GUI
    /// </summary>
    internal sealed class FirmwareAssignerFunction : OutputOnlyAssignerFunction
    {
        private readonly CardDriver card;
        private readonly int cardNumber;

        public FirmwareAssignerFunction(int cardNumber, CardDriver card) : base("Firmware", AssignerRegularity.Project, cardNumber, 0, DisplayAs.VersionList, null)
        {
            this.card = card;
            this.cardNumber = cardNumber;
            card.IsFittedChanged += OnIsFittedChanged;
            card.FirmwareVersionChanged += OnFirmwareVersionChanged;
            SendVersions();
        }

        void OnIsFittedChanged(object sender, System.EventArgs e)
        {
            SendVersions();
        }

        void OnFirmwareVersionChanged(object sender, System.EventArgs e)
        {
            SendVersions();
        }

        void SendVersions()
        {
            // While the card is not fitted nothing is sent, so displays keep whatever list they
            // last received.
            if (!card.IsFitted)
                return;
            // Reads the firmware updater through the static RouterCardHost.DspDriver on each send.
            var firmwareUpdater = RouterCardHost.DspDriver.IoFirmwareUpdater;
            // The single entry is labelled "Internal I/O" and carries the card's current firmware
            // version and card number.
            var versionDatas = new[]
                {
                    firmwareUpdater.VersionDataBuilder.Get023VersionData(new VersionedComponentInfo("Internal I/O", card.FirmwareVersion, cardNumber, 0, true), cardNumber),
                };
            SendToDisplays(new VersionListValueEventArgs(versionDatas));
        }
    }
}
