namespace LocalIO.GenericControl {
    /// <summary>
    ///   A container for the global attention LEDs clearer switch of the internal I/O card.
    /// </summary>
    internal sealed class AttentionLedsClearer {
        private readonly PRIRORA.RouterCard.Card041 card;

        private readonly IODevice.GenericControl.ClientScopeRegistryTree clearFunction;

        #region Constructors

        /// <summary>
        ///   Initialises a new instance of the <see cref = "AttentionLedsClearer" /> class.
        /// </summary>
        /// <param name="card">Router card model.
        /// </param>
        /// <param name="cardNumber">The card number.
        /// </param>
        public AttentionLedsClearer(PRIRORA.RouterCard.Card041 card, int cardNumber) {
            this.card = card;
            clearFunction = new IODevice.GenericControl.ClientScopeRegistryTree("ClearAttentionLeds", PRIRORA.NetworkTypes.AssignerRegularity.Complex, cardNumber, 0);
            AttachClearer();
            PRIRORA.BulkIO.GenericControl.Functions.GlobalClearAllAttentionLedsFunction.Instance.RegisterAttentionLedsClearingFunction(
                clearFunction.ExitIcon as GenericFunction.TemplateStackRegistryTree);
        }

        #endregion

        #region Properties

        public PRIRORA.SolraLor.Parameters.IControlsParameter<bool> ClearControl {
            get { return clearFunction; }
        }

        #endregion

        #region Methods

        /// <summary>Attach attention LED clearer.</summary>
        private void AttachClearer() {
            // When the card exposes no clear-all parameter, the control is left unattached but is
            // still registered globally.
            PRIRORA.SolraLor.Parameters.Parameter parameter = card.AttentionClearAll.ListResourceAndTestStream;
            if (parameter != null) {
                parameter.Attach(ClearControl, PRIRORA.SolraLor.Permissions.ControlLevel.Minimal);
            }
        }

        #endregion
    }
}
