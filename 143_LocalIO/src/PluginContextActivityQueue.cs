namespace
LocalIO.GenericControl
{
    using System;

    using PRIRORA.AudioEngineLib.IO;
    using PRIRORA.IOCard;
    using PRIRORA.SolraLor.GenericControl;
    using PRIRORA.LocalIO;
    using PRIRORA.NetworkTypes;

    using VersionData = PRIRORA.NetworkTypes.VersionData;

    /// <summary>
    /// Reports the firmware version of the internal I/O card.
    /// </summary>
    internal sealed class
    FirmwareVersionFunction :
        OutputOnlyAssignerFunction
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FirmwareVersionFunction"/> class.
        /// </summary>
        /// <param name="id">The function's ID.</param>
        /// <param name="driver">CardDriver reference.</param>
        public
        FirmwareVersionFunction(int id, CardDriver driver)
            :
            base("Firmware", AssignerRegularity.Regular, id, 0, DisplayAs.TableRow)
        {
            this.driver = driver;
            functionId = id;

            // Both events resend the version, so the displays update when the card is fitted and
            // when its firmware changes.
            this.driver.IsFittedChanged += OnIsFittedChanged;
            this.driver.FirmwareVersionChanged += OnFirmwareVersionChanged;
            // The current version is sent at once so the displays need not wait for the first
            // event.
            SendFirmwareVersion();
        }

        private readonly CardDriver
        driver;

        private readonly int
        functionId;

        /// <summary>
        /// Handles a change of the card's fitted state.
        /// </summary>
        /// <param name="sender">The card driver.</param>
        /// <param name="e">The event data.</param>
        private
        void
        OnIsFittedChanged(object sender, EventArgs e) =>
            SendFirmwareVersion();

        /// <summary>
        /// Handles a change of the card's firmware version.
        /// </summary>
        /// <param name="sender">The card driver.</param>
        /// <param name="e">The event data.</param>
        private void
        OnFirmwareVersionChanged(object sender, EventArgs e) =>
            SendFirmwareVersion();

        /// <summary>
        /// Sends the firmware version of the card to the displays if the card is fitted.
        /// </summary>
        private void
        SendFirmwareVersion()
        {
            // Nothing is sent while the card is not fitted, so the displays keep whatever they
            // last showed.
            if (!driver.IsFitted)
            {
                return;
            }

            var firmwareUpdater = RouterCardHost.DspDriver.IoFirmwareUpdater;

            var versionData =
                firmwareUpdater
                    .VersionDataBuilder
                    .Get023VersionData
                    (
                        new VersionedComponentInfo
                        (
                            "Internal I/O",
                            driver.FirmwareVersion,
                            functionId,
                            0,
                            true
                        ),
                        functionId
                    );

            // A list holding one entry is sent, because the displays take the version as a list.
            var versionList =
                new VersionData[1] { versionData };

            SendToDisplays(new VersionListValueEventArgs(versionList));
        }
    }
}
