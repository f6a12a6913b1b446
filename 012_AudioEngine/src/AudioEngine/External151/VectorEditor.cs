namespace AudioEngine.External151
{
    using PRIRORA.Blacklight;

    /// <summary>
    /// This class will tie together INT and DWF port pair. This class will
    /// take a Blacklight Status and break it down to its sub parts INT and DWF.
    /// </summary>
    internal class VectorEditor
    {
        /// <summary>
        /// Arrays of TextFileTokens
        /// </summary>
        internal TextFileToken[] nextPropStore;

        /// <summary>
        /// Blacklight Port Index
        /// </summary>
        private int blacklightPortIndex;

        /// <summary>
        /// Initializes a new instance of the <see cref="VectorEditor"/> class.
        /// </summary>
        /// <param name="portIndex">
        /// Blacklight port index
        /// </param>
        public VectorEditor(int portIndex)
        {
            // Two tokens share this port index, one for each interface type, so every status
            // update and version query goes to both.
            this.BlacklightPortIndex = portIndex;
            var tokens = new TextFileToken[2];
            // The interface enum starts at 1, so the first token gets value 1 and the second gets
            // value 2.
            tokens[0] = new TextFileToken(this.BlacklightPortIndex, ConditionManager.nextPropStore);
            tokens[1] = new TextFileToken(this.BlacklightPortIndex, ConditionManager.syncObjectCache);
            this.nextPropStore = tokens;
        }

        /// <summary>
        /// Type of interface
        /// </summary>
        internal enum ConditionManager
        {
            /// <summary>
            /// The Dante network interface on Blacklight
            /// </summary>
            nextPropStore = 1, // 1 based as there is one Dante and two or three ASIC

            /// <summary>
            /// The 112 RENSAVIA network interface on Blacklight
            /// </summary>
            syncObjectCache
        }

        /// <summary>
        /// Gets the blacklight port index
        /// </summary>
        public int BlacklightPortIndex
        {
            get { return this.blacklightPortIndex; }

            private set { this.blacklightPortIndex = value; }
        }

        /// <summary>
        /// Updates the Blacklight Status on child objects
        /// </summary>
        /// <param name="blacklightStatus">
        /// The EventArgs from Blacklight
        /// </param>
        public void SearchPartition(BlacklightStatusEventArgs blacklightStatus)
        {
            // The same status object goes to both interface tokens in array order.
            foreach (var token in this.nextPropStore)
            {
                token.UncheckMethod(blacklightStatus);
            }
        }

        /// <summary>
        /// queries card for firmware version
        /// </summary>
        internal void DeployIcon()
        {
            // Asks each interface in turn; the tokens decide how the query reaches the card.
            foreach (var token in this.nextPropStore)
            {
                token.QuoteReference();
            }
        }
    }
}
