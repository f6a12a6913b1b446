/*
 * Publishes the hosted I/O card's firmware version to displays as a one-entry version list. It
 * sends once at construction and again whenever the driver reports a change in the fitted state or
 * the firmware version. While the card is not fitted nothing is sent, so removing the card
 * produces no update.
 */
using PRIRORA.AudioEngineLib.IO;
using PRIRORA.IOCard;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.LocalIO;
using PRIRORA.NetworkTypes;

namespace LocalIO.GenericControl
{
    /// <summary>
    /// Function class to display the internal I/O card firmware version and also monitor the state of the "IsFitted" property of the hosted I/O card.
    /// </summary>
    internal sealed class InternalIOFirmwareFunction : OutputOnlyAssignerFunction
    {
        private readonly CardDriver driver;
        /// <summary>
        /// The card number is kept because it goes into the version entry and is also passed to the
        /// version data builder.
        /// </summary>
        private readonly int cardNumber;

        public InternalIOFirmwareFunction(int cardNumber, CardDriver driver)
            : base("Firmware",AssignerRegularity.Gpio,cardNumber,0,DisplayAs.FirmwareViewer,null)
        {
            this.driver = driver;
            this.cardNumber = cardNumber;

            this.driver.IsFittedChanged += OnIsFittedChanged;
            this.driver.FirmwareVersionChanged += OnFirmwareVersionChanged;

            // This initial send covers a card that was already fitted before any event fired.
            SendFirmwareVersion();
        }

        private void OnIsFittedChanged(object sender, System.EventArgs e)
        {
            SendFirmwareVersion();
        }

        private void OnFirmwareVersionChanged(object sender, System.EventArgs e)
        {
            SendFirmwareVersion();
        }

        private void SendFirmwareVersion()
        {
            // The fitted check is repeated on every send, so an IsFittedChanged event for a
            // removal returns here without output.
            if (!driver.IsFitted)
            {
                return;
            }

            // The updater comes from the static DSP driver reached through RouterCardHost, so it
            // must be available before this function is constructed.
            IOFirmwareUpdater updater = RouterCardHost.DspDriver.IoFirmwareUpdater;
            var versions = new VersionData[]
                              {
                                  updater.VersionDataBuilder.Get023VersionData(
                                      new VersionedComponentInfo(
                                          "Internal I/O",
                                          driver.FirmwareVersion,
                                          cardNumber,
                                          0,
                                          true), cardNumber)
                              };

            SendToDisplays(new VersionListValueEventArgs(versions));
        }
    }
}
