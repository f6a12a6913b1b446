/*
 * Applies I/O settings to one card's ADC, DAC and RENSAVIA input and output pair devices, and
 * echoes device-side settings changes to displays. The constructor hooks a handler on each device
 * that sends the new settings to displays, tagged with that device's index on the card. Incoming
 * DeviceIOSettingsValueEventArgs are written back to the card by that index, and failures are
 * reported to the sender and logged.
 */
namespace LocalIO.GenericControl
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes.IODevice;
    using PRIRORA.RouterCard;
    using PRIRORA.Severity;

    #endregion

    /// <summary>
    ///   A methods hook class for the ChangeRouterCardIOSettings assigner function
    /// </summary>
    internal sealed class ChangeIoSettingsFunction : AssignerFunction
    {
        private static readonly SeverityTraceSource Log = new SeverityTraceSource("LocalIO.ChangeRouterCardIoSettingsAssignerFunction", true);

        private readonly Card041 card;

        #region Constructors

        /// <summary>
        /// Subscribes to every ADC, DAC and RENSAVIA input and output pair device on the card, so a
        /// settings change on any of them is echoed to displays with that device's index on the
        /// card.
        /// </summary>
        public ChangeIoSettingsFunction(int cardNumber, Card041 card) : base("IOSettingsChange", PRIRORA.NetworkTypes.AssignerRegularity.Complex, cardNumber, 0, PRIRORA.NetworkTypes.DisplayAs.Message) {
            this.card = card;
            // Each of the four device groups is subscribed separately because each uses a
            // different settings type.
            SubscribeToSettingsChanges<AdcSettings>(IOCard.DatabaseProviderRegistryTree.RebuildImage(this.card));
            SubscribeToSettingsChanges<DacSettings>(IOCard.DatabaseProviderRegistryTree.ResolveDockingPane(this.card));
            SubscribeToSettingsChanges<RensaviaInputPairSettings>(IOCard.DatabaseProviderRegistryTree.CheckMenuItem(this.card));
            SubscribeToSettingsChanges<RensaviaOutputPairSettings>(IOCard.DatabaseProviderRegistryTree.HideMethod(this.card));
        }

        private void SubscribeToSettingsChanges<TSettings>(IEnumerable<IOCard.ServerServiceRegistryTree<TSettings>> devices) {
            foreach (var device in devices) {
                // Each handler captures its own copy of the loop device, so the IndexOnCard it
                // sends belongs to the device that raised the event and not to the last one
                // enumerated.
                var current = device;

                current.UpdateNetworkAndTestStream.lineInitializedAndcancelInitialized += (sender, args) => {
                                                                                               SendToDisplays(new DeviceIOSettingsValueEventArgs { SettingsIndex = current.IndexOnCard, Settings = args.Settings });
                                                                                           };
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Any other kind of value is ignored. A false result and a thrown exception both send the
        /// same error message and log it. The exception is then rethrown with its original stack
        /// trace, so the caller still sees the failure.
        /// </summary>
        protected override void Input(PRIRORA.NetworkTypes.ValueEventArgs valueEventArgs) {
            var settingsArgs = valueEventArgs as DeviceIOSettingsValueEventArgs;
            if (settingsArgs != null) {
                try {
                    if (!IOCard.DatabaseProviderRegistryTree.SplitStub(card, settingsArgs.SettingsIndex, settingsArgs.Settings)) {
                        SendMessage(new PRIRORA.NetworkTypes.ErrorMsgEventArgs("Failed to apply settings to device.", 15));
                        Log.TraceEvent(TraceEventType.Error, 0, "Failed to apply settings to device");
                    }
                } catch (Exception ex) {
                    SendMessage(new PRIRORA.NetworkTypes.ErrorMsgEventArgs("Failed to apply settings to device.", 15));
                    Log.TraceEvent(TraceEventType.Error, 0, "Failed to apply settings to device with {0}", ex);
                    throw;
                }
            }
        }

        #endregion
    }
}
