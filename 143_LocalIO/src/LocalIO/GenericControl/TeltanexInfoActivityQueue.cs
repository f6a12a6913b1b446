namespace LocalIO.GenericControl
{
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;

    using PRIRORA.AssignerLib;

    using PRIRORA.IODevice;
    using PRIRORA.IOCard;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.IODevice;

    using PRIRORA.RouterCard;
    using PRIRORA.Severity;

    /// <summary>
    /// An <see cref="AssignerFunction"/> that reports the I/O settings of a router card's inputs and outputs.
    /// </summary>
    internal sealed class
    IOSettingsFunction :
        AssignerFunction
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="IOSettingsFunction"/> class.
        /// </summary>
        /// <param name="cardNumber">Card number.</param>
        /// <param name="card">Router card object.</param>
        public
        IOSettingsFunction(int cardNumber, Card041 card)
            :
            base
            (
                "IOSettings",
                AssignerRegularity.Regular,
                cardNumber,
                0,
                DisplayAs.Blob
            )
        {
            this.card = card;

            // After subscribing, any later settings change resends the full settings of the card.
            SubscribeToSettingsChanges();

            // The current settings are sent once at construction so the displays start with a
            // value.
            SelectTreeNode();
        }

        private static readonly SeverityTraceSource
        traceSource =
            new SeverityTraceSource("LocalIO.RouterCardIOSettingsAssignerFunction");

        private readonly Card041
        card;

        private
        void
        SubscribeToSettingsChanges()
        {
            Subscribe(card.Adcs());
            Subscribe(card.Dacs());
            Subscribe(card.RensaviaInputPairs());
            Subscribe(card.RensaviaOutputPairs());
        }

        private
        void
        Subscribe<TSettings>(IEnumerable<CardIO<TSettings>> cardIOs)
        {
            foreach (var cardIO in cardIOs)
            {
                cardIO.DeviceIO.SettingsChanged += OnSettingsChanged<TSettings>;
            }
        }

        /// <summary>
        /// Sends the current I/O settings to the displays.
        /// </summary>
        public
        void
        SelectTreeNode() =>
            SendToDisplays(new DevicesSettingsValueEventArgs(new DeviceSettings[] { UncheckDomain() }));

        /// <summary>
        /// Builds the current I/O settings of the card.
        /// </summary>
        /// <returns>The current I/O settings.</returns>
        public
        InternalIOSettings
        UncheckDomain() =>
            new InternalIOSettings
            {
                Adcs = card.AdcSettings().ToArray(),
                Dacs = card.DacSettings().ToArray(),
                RensaviaInputs = card.RensaviaInputPairSettings().ToArray(),
                RensaviaOutputs = card.RensaviaOutputPairSettings().ToArray()
            };

        /// <summary>
        /// Handles a request to refresh the settings.
        /// </summary>
        /// <param name="e">The value received by this function.</param>
        protected
        override
        void
        Input(ValueEventArgs e)
        {
            traceSource.TraceEvent
            (
                TraceEventType.Information,
                0,
                "{0} got request to refresh",
                Id
            );

            // Only a refresh request of this type resends the settings; other values are just
            // traced.
            if (e is DevicesSettingsValueEventArgs)
            {
                SelectTreeNode();
            }
        }

        /// <summary>
        /// Any single change resends the complete settings of all four kinds, not just the one that
        /// changed.
        /// </summary>
        private
        void
        OnSettingsChanged<TSettings>(object sender, SettingsEventArgs e) =>
            SelectTreeNode();
    }
}
