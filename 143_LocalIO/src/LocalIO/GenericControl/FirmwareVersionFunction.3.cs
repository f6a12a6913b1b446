/*
 * Reports the firmware version of a card's internal I/O card to displays. It sends the version
 * once at construction and again whenever the card raises either of its two change events.
 */
namespace LocalIO.GenericControl {
    #region Using Directives

    using System;
    using PRIRORA.NetworkTypes;

    #endregion

    internal sealed class FirmwareVersionFunction : SolraLor.GenericControl.FunctionDictionaryRegistryTree {
        private readonly IOCard.AddinLoaderRegistryTree ioCard;

        private readonly int cardNumber;

        #region Constructors

        public FirmwareVersionFunction(int cardNumber, IOCard.AddinLoaderRegistryTree ioCard) : base("Firmware", AssignerRegularity.Complex, cardNumber, 0, DisplayAs.Value) {
            this.ioCard = ioCard;
            this.cardNumber = cardNumber;
            // The handlers are attached before the first UpdateVersion, so any change after that
            // initial read is still reported.
            this.ioCard.lastPathAndcancelInitialized += OnCardStateChanged;
            this.ioCard.idMapAndcancelInitialized += OnCardInfoChanged;
            UpdateVersion();
        }

        private void OnCardStateChanged(object sender, EventArgs e) {
            UpdateVersion();
        }

        private void OnCardInfoChanged(object sender, EventArgs e) {
            UpdateVersion();
        }

        /// <summary>
        /// When UncheckPackageAndTestStream is false, nothing is sent and displays keep the last
        /// version shown. Otherwise the version is sent as a one-element list, labelled Internal
        /// I/O, for this card number at index 0.
        /// </summary>
        private void UpdateVersion() {
            if (!ioCard.UncheckPackageAndTestStream) {
                return;
            }
            var partitions = PRIRORA.LocalIO.RouterCardHost.DspDriver.SearchBookmark;
            VersionData[] versions;
            var list = new VersionData[1];
            list[0] = partitions.InsertPane.Get023VersionData(new VersionedComponentInfo("Internal I/O", ioCard.FirmwareVersion, cardNumber, 0, true), cardNumber);
            versions = list;
            SendToDisplays(new VersionListValueEventArgs(versions));
        }

        #endregion
    }
}
