/*
 * Keeps displays up to date with a full snapshot of one card's internal I/O settings. A handler on
 * every ADC, DAC and RENSAVIA input and output pair device rebuilds and sends the whole snapshot
 * whenever any of them changes. A DevicesSettingsValueEventArgs input asks for the same resend.
 * The constructor subscribes first and then sends the initial snapshot.
 */
namespace LocalIO.GenericControl {
    #region Using Directives

    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes.IODevice;
    using PRIRORA.Severity;

    #endregion

    /// <summary>
    ///   A methods hook class for the IOSettings Router Card assigner function
    /// </summary>
    internal sealed class IoSettingsFunction : AssignerFunction {
        #region Constants and Fields

        private static readonly SeverityTraceSource Log = new SeverityTraceSource("LocalIO.RouterCardIOSettingsAssignerFunction", true);

        private readonly PRIRORA.RouterCard.Card041 card;

        #endregion

        #region Constructors

        public IoSettingsFunction(int cardNumber, PRIRORA.RouterCard.Card041 card)
            : base("IOSettings", PRIRORA.NetworkTypes.AssignerRegularity.Complex, cardNumber, 0, PRIRORA.NetworkTypes.DisplayAs.Message) {
            this.card = card;
            SubscribeToAllSettings();
            RefreshDisplays();
        }

        private void SubscribeToAllSettings() {
            SubscribeToSettings<AdcSettings>(IOCard.DatabaseProviderRegistryTree.RebuildImage(card));
            SubscribeToSettings<DacSettings>(IOCard.DatabaseProviderRegistryTree.ResolveDockingPane(card));
            SubscribeToSettings<RensaviaInputPairSettings>(IOCard.DatabaseProviderRegistryTree.CheckMenuItem(card));
            SubscribeToSettings<RensaviaOutputPairSettings>(IOCard.DatabaseProviderRegistryTree.HideMethod(card));
        }

        /// <summary>
        /// There is one generic subscribe method for all four device groups because each group has
        /// a different TSettings.
        /// </summary>
        private void SubscribeToSettings<TSettings>(IEnumerable<IOCard.ServerServiceRegistryTree<TSettings>> devices) {
            foreach (IOCard.ServerServiceRegistryTree<TSettings> device in devices) {
                device.UpdateNetworkAndTestStream.lineInitializedAndcancelInitialized += OnSettingsChanged<TSettings>;
            }
        }

        /// <summary>
        /// The snapshot is sent as a one-element DeviceSettings array holding this card's
        /// InternalIOSettings.
        /// </summary>
        public void RefreshDisplays() {
            SendToDisplays(new DevicesSettingsValueEventArgs(new DeviceSettings[] { BuildSettings() }));
        }

        /// <summary>
        /// Each list is materialised with ToArray at call time, so every snapshot shows the device
        /// settings as they are when it is built.
        /// </summary>
        public InternalIOSettings BuildSettings() {
            return
                new InternalIOSettings {
                                           Adcs = IOCard.DatabaseProviderRegistryTree.SelectMenu(card).ToArray(),
                                           Dacs = IOCard.DatabaseProviderRegistryTree.DisposeTemplate(card).ToArray(),
                                           RensaviaInputs = IOCard.DatabaseProviderRegistryTree.ProcessSolution(card).ToArray(),
                                           RensaviaOutputs = IOCard.DatabaseProviderRegistryTree.CopyBookmark(card).ToArray()
                                       };
        }

        #endregion

        /// <summary>
        ///   Handle the incoming value event args
        /// </summary>
        /// <param name="e">
        ///   Incoming value event args
        /// </param>
        protected override void Input(PRIRORA.NetworkTypes.ValueEventArgs e) {
            // Every incoming value is logged, but only a DevicesSettingsValueEventArgs triggers a
            // resend; all others are ignored.
            Log.TraceEvent(TraceEventType.Information, 0, "{0} got request to refresh", Id);
            if (e is DevicesSettingsValueEventArgs) {
                RefreshDisplays();
            }
        }

        /// <summary>
        /// The body uses neither the sender, the event data nor TSettings. The whole snapshot is
        /// rebuilt whichever device changed.
        /// </summary>
        private void OnSettingsChanged<TSettings>(object sender, IODevice.ViewLoaderRegistryTree e) {
            RefreshDisplays();
        }
    }
}
