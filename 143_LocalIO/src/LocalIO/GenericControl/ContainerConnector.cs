/*
 * Defines the assigner functions that tie one router card and its hosted I/O card to displays and
 * controls. The settings-change function pushes per-I/O settings to displays whenever any ADC, DAC
 * or RENSAVIA pair reports a change, and applies settings that arrive as input back to the card.
 * The DAC gain function writes one gain to every DAC. The firmware function reports the I/O card's
 * firmware version while the card is fitted, and the fitted function drives an LED display from
 * the card's fitted state. Each class does its wiring in its constructor, so it is live as soon as
 * it is built.
 */
namespace LocalIO.GenericControl
{
    using PRIRORA.IOCard;

    /// <summary>
    /// Assigner function for setting the I/O settings e.g. ADC gain on the router.
    /// </summary>
    internal sealed class ChangeRouterCardIoSettingsAssignerFunction : PRIRORA.AssignerLib.AssignerFunction
    {
        /// <summary>
        /// Card whose I/O lists are enumerated to attach change handlers, and which receives
        /// settings that arrive as input.
        /// </summary>
        private readonly PRIRORA.RouterCard.Card041 routerCard;

        public ChangeRouterCardIoSettingsAssignerFunction(int cardNumber, PRIRORA.RouterCard.Card041 routerCard)
            : base(
                "IOSettingsChange",
                PRIRORA.NetworkTypes.AssignerRegularity.Router,
                cardNumber,
                0,
                PRIRORA.NetworkTypes.DisplayAs.Card041IoConnectorSettings,
                null,
                PRIRORA.NetworkTypes.InputValidity.IOSettings,
                PRIRORA.NetworkTypes.OutputValidity.IOSettings,
                PRIRORA.NetworkTypes.DisplayUnits.CardIONumberofCardIO)

        {
            // Assigned before the handlers are added because those calls enumerate this card's
            // ADCs, DACs and RENSAVIA pairs.
            this.routerCard = routerCard;

            // Add I/O settings changed event handlers.
            AddSettingsChangedHandlers(
                this.routerCard.Adcs());
            AddSettingsChangedHandlers(
                this.routerCard.Dacs());
            AddSettingsChangedHandlers(
                this.routerCard.RensaviaInputPairs());
            AddSettingsChangedHandlers(
                this.routerCard.RensaviaOutputPairs());
        }

        /// <summary>
        /// A single trace source shared by all instances of this class; failures in Input are
        /// written here.
        /// </summary>
        private static readonly PRIRORA.Severity.SeverityTraceSource Log =
            new PRIRORA.Severity.SeverityTraceSource("LocalIO.ChangeRouterCardIoSettingsAssignerFunction");

        // I/O settings of changed IOs are sent to displays.
        private void AddSettingsChangedHandlers<TSettings>(
            System.Collections.Generic.IEnumerable<PRIRORA.IOCard.CardIO<TSettings>> cardIOs)
        {
            // Subscribes each I/O in the sequence once per call, so calling again for the same
            // sequence would add a second handler and send each change twice.
            foreach (PRIRORA.IOCard.CardIO<TSettings> cardIO in cardIOs)
            {
                AddSettingsChangedHandler(cardIO);
            }
        }
        private void AddSettingsChangedHandler<TSettings>(PRIRORA.IOCard.CardIO<TSettings> cardIO)
        {
            // The lambda captures cardIO, so each change is sent with that I/O's own IndexOnCard
            // and the new settings from the event, rather than a snapshot of the whole card.
            cardIO.DeviceIO.SettingsChanged += (sender, e) => SendToDisplays(
                new PRIRORA.NetworkTypes.IODevice.DeviceIOSettingsValueEventArgs
                {
                    SettingsIndex = cardIO.IndexOnCard,
                    Settings = e.Settings
                });
        }

        /// <summary>
        /// Only DeviceIOSettingsValueEventArgs inputs are acted on; any other input type is ignored
        /// without a message.
        /// </summary>
        protected override void Input(PRIRORA.NetworkTypes.ValueEventArgs valueEventArgs)
        {
            // Apply settings to the I/O cards.
            if (valueEventArgs is PRIRORA.NetworkTypes.IODevice.DeviceIOSettingsValueEventArgs settingValue)
            {
                try
                {
                    // A false return is reported to the sender as an error message and logged, but
                    // nothing is thrown.
                    if (!routerCard.TryApplyIOSettings(settingValue.SettingsIndex, settingValue.Settings))
                    {
                        SendMessage(
                            new PRIRORA.NetworkTypes.ErrorMsgEventArgs(
                                "Failed to apply settings to device."));
                        Log.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                            "Failed to apply settings to device");
                    }
                }
                catch (System.Exception e)
                {
                    // An exception produces the same message and a log entry that includes the
                    // exception, and is then rethrown to the caller.
                    SendMessage(
                        new PRIRORA.NetworkTypes.ErrorMsgEventArgs(
                            "Failed to apply settings to device."));
                    Log.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                        "Failed to apply settings to device with {0}", e);
                    throw;
                }
            }

        }
    }

    #region Channel IO Functions

    /// <summary>
    /// Gain control whose single value is applied to all DACs of the router card at once.
    /// </summary>
    internal sealed class DacGainFunction : PRIRORA.RouterCard.GenericControl.Functions.MultiDacGainFunction
    {
        private readonly PRIRORA.RouterCard.Card041 routerCard;

        public DacGainFunction(
            PRIRORA.RouterCard.Card041 routerCard,
            int cardNumber)
            : base(
                "DacGain",
                PRIRORA.NetworkTypes.AssignerRegularity.Router,
                cardNumber,
                0)
        {
            this.routerCard = routerCard;
        }

        protected override void UpdateHardware()
        {
            // One settings object carrying only the gain is built from the current value, and the
            // same instance is passed to every DAC, so all DACs get the same gain; with no DACs,
            // nothing is written.
            var dacSettings = new PRIRORA.NetworkTypes.IODevice.DacSettings
            {
                Gain = CurrentRealValue.RealValue
            };

            foreach (var dac in
                routerCard.Dacs())
            {
                dac.ApplySettings(dacSettings);
            }
        }
    }

    #endregion

    #region Misc Functions

    /// <summary>
    /// Assigner function for firmware display.
    /// </summary>
    internal sealed class FirmwareAssignerFunction : PRIRORA.SolraLor.GenericControl.OutputOnlyAssignerFunction
    {
        private readonly PRIRORA.IOCard.CardDriver cardDriver;
        private readonly int cardNumber;

        /// <summary>
        /// cardNumber is stored because the version record built later uses it twice: in the
        /// component info and as the builder's card argument.
        /// </summary>
        public FirmwareAssignerFunction(int cardNumber, PRIRORA.IOCard.CardDriver cardDriver)
            : base(
                "Firmware",
                PRIRORA.NetworkTypes.AssignerRegularity.Router,
                cardNumber,
                0,
                PRIRORA.NetworkTypes.DisplayAs.Card041InternalIoFirmware,
                null)
        {
            this.cardDriver = cardDriver;
            this.cardNumber = cardNumber;

            // Update the firmware when it changes.
            this.cardDriver.IsFittedChanged += OnIsFittedChanged;
            // A fitted-state change and a version change both lead to the same refresh, so a card
            // fitted after startup reports its version without a separate version event; the
            // refresh also runs once right after these subscriptions.
            this.cardDriver.FirmwareVersionChanged += OnFirmwareVersionChanged;

            // Initialize value.
            UpdateFirmwareVersion();
        }

        private void OnIsFittedChanged(object sender, System.EventArgs e)
        {
            UpdateFirmwareVersion();
        }

        private void OnFirmwareVersionChanged(object sender, System.EventArgs e)
        {
            UpdateFirmwareVersion();
        }

        private void UpdateFirmwareVersion()
        {
            // An unfitted card sends nothing here, so displays keep whatever was sent last.
            if (!cardDriver.IsFitted)
            {
                return;
            }

            // Update version for DSP.
            var updater = PRIRORA.LocalIO.RouterCardHost.DspDriver.IoFirmwareUpdater;

            // The list always holds exactly one entry: the internal I/O firmware version, with
            // this card number and index 0.
            var versionDataArray = new[]
            {
                updater.VersionDataBuilder.Get023VersionData(
                    new PRIRORA.NetworkTypes.VersionedComponentInfo(
                        "Internal I/O", cardDriver.FirmwareVersion, cardNumber, 0), cardNumber)
            };

            SendToDisplays(new PRIRORA.NetworkTypes.VersionListValueEventArgs(versionDataArray));
        }
    }

    /// <summary>
    /// Assigner function for checking whether the parent node is fitted. 
    /// Sends SendToDisplays(On) if the node is fitted and SendToDisplays(Off)
    /// if the node is not fitted. 
    /// </summary>
    internal sealed class IsFittedAssignerFunction : PRIRORA.SolraLor.GenericControl.OutputOnlyAssignerFunction
    {
        private readonly PRIRORA.IOCard.CardDriver cardDriver;

        public IsFittedAssignerFunction(int cardNumber, PRIRORA.IOCard.CardDriver cardDriver)
            : base(
                "IsFitted",
                PRIRORA.NetworkTypes.AssignerRegularity.Router,
                cardNumber,
                0,
                PRIRORA.NetworkTypes.DisplayAs.LedDisplay,
                null)
        {
            this.cardDriver = cardDriver;

            // Only on a console, real or pretended, does the LED follow the card's actual fitted
            // state; elsewhere it is set On once and never changes, because no handler is
            // attached.
            if (PRIRORA.UtilsLib.ProcessUtil.IsOnAConsole ||
                PRIRORA.UtilsLib.ProcessUtil.PretendOnAConsole)
            {
                // Send value when output changes.
                cardDriver.IsFittedChanged += OnIsFittedChanged;

                SendFittedState(
                    cardDriver.IsFitted);
            }
            else
            {
                SendFittedState(true);
            }
        }

        private void SendFittedState(bool isFitted)
        {
            if (isFitted)
            {
                SendToDisplays(PRIRORA.NetworkTypes.LedValueEventArgs.On);
            }
            else
            {
                SendToDisplays(PRIRORA.NetworkTypes.LedValueEventArgs.Off);
            }
        }

        private void OnIsFittedChanged(object sender, System.EventArgs e)
        {
            SendFittedState(cardDriver.IsFitted);
        }
    }

    #endregion
}
