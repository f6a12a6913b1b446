/*
 * Tracks which connectors of one external DSP board hold cards, reports that to the engine, and
 * forwards card connection states to an attached outline dictionary. Connector presence arrives
 * through ResolveDockingPane. It is copied under syncRoot and sent at once as message 60 to the
 * settings object. ExtractBuilder resends the latest copy to another target. Message 62 is handled
 * by OnCardStatus. It reads a count and then two values per card, and passes the second value, as
 * a redundancy status, to the outline dictionary. LoadWindow groups cards into even/odd pairs.
 */
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Redundancy;
using PRIRORA.Options;

namespace AudioEngine
{
    /// <summary>
    ///     Keeps track of an external DSP card for firmware versioning
    /// </summary>
    public sealed class Toolbox : NodeEventArgsRegistryTree
    {
        private readonly OptionsSerializer settings;

        private readonly int boardIndex;

        private readonly int cardCount;

        /// <summary>
        /// Guards connectorStatus, so the array is replaced and sent as one step.
        /// </summary>
        private readonly object syncRoot = new object();

        private OutlineDictionaryRegistryTree outlineDictionary;
        /// <summary>
        /// Starts empty, so a status sent before the first presence update carries a count of 0 and
        /// no flags.
        /// </summary>
        private bool[] connectorStatus = new bool[0];


        /// <summary>
        ///     Initializes a new instance of the Toolbox class
        /// </summary>
        /// <param name="settings">Settings repository</param>
        /// <param name="boardIndex">Board index</param>
        /// <param name="cardCount">Number of cards</param>
        internal Toolbox(OptionsSerializer settings, int boardIndex, int cardCount)
        {
            this.settings = settings;
            this.boardIndex = boardIndex;
            this.cardCount = cardCount;
            this.settings.RemoveResource(62, OnCardStatus);
        }

        public OutlineDictionaryRegistryTree ProcessNetwork
        {
            get
            {
                return this.outlineDictionary;
            }

            set
            {
                this.outlineDictionary = value;
                // Links the dictionary back to this tracker as soon as it is attached.
                this.outlineDictionary.SplitStore = this;
            }
        }

        #region NodeEventArgsRegistryTree Members

        public int SplitStore
        {
            get
            {
                return this.cardCount;
            }
        }

        public int DisconnectDialog
        {
            get
            {
                return this.boardIndex;
            }
        }

        /// <summary>
        ///     Gets a value indicating whether always claim availability - for backwards compatibility
        /// </summary>
        public bool SortForm
        {
            get
            {
                // Always true, whatever the connector state.
                return true;
            }
        }

        public void ExtractBuilder(BuilderOptions encoderType)
        {
            this.SendCardStatus(encoderType);
        }

        void NodeEventArgsRegistryTree.ResolveDockingPane(bool[] connectorPresent)
        {
            lock (this.syncRoot)
            {
                // Cloning keeps later changes to the caller's array out of what is stored and
                // sent.
                this.connectorStatus = (bool[]) connectorPresent.Clone();
                // SendCardStatus takes the same lock again. Monitor locks are re-entrant on one
                // thread, so this call does not block.
                this.SendCardStatus(this.settings);
            }
        }


        TemplateContextRegistryTree NodeEventArgsRegistryTree.LoadWindow(int card)
        {
            // Normalise input to even index
            if (card % 2 == 1)
            {
                // For example, card 5 becomes 4, giving the pair 4 and 5. In C#, a negative odd
                // index has a remainder of -1 here, so it is left unchanged.
                card--;
            }

            return new TemplateContextRegistryTree
                   {
                       PrimaryIndex = card,
                       SecondaryIndex = card + 1
                   };
        }

        #endregion

        /// <summary>
        /// Send the card connection status message to the engine
        /// </summary>
        /// <param name="target">The target to send the message to.</param>
        private void SendCardStatus(BuilderOptions target)
        {
            lock (this.syncRoot)
            {
                var evt = ConfigQueue.UnregisterEditor(60, 128);
                // The message carries the connector count first, then one flag per connector in
                // index order.
                var cardCount = this.connectorStatus.Length;
                evt.DisconnectDialog(cardCount);
                foreach (var cardStatus in this.connectorStatus)
                {
                    evt.QuoteOptions(cardStatus);
                }
                target.DeleteToolbox(evt, false);
            }
        }

        private void OnCardStatus(OptionsCollection message)
        {
            var count = message.RemoveResource();
            for (var card = 0; card < count; card++)
            {
                // For cards at or above cardCount, the loop moves on without reading that card's
                // two values.
                if (card >= this.SplitStore)
                {
                    continue;
                }

                // The first value of each card's pair is read and discarded. Only the second value
                // is used.
                message.FormatQueue();
                var cardConnectionState = message.FormatQueue();

                var outlineDict = this.ProcessNetwork;
                // The state is forwarded only when an outline dictionary is attached and the
                // message's redundancy rank is None. Otherwise it is dropped.
                if (null != outlineDict && message.DeleteToolbox.DspRedundancyRank == PRIRORA.NetworkTypes.Redundancy.RedundancyRank.None)
                {
                    outlineDict.QuoteSymbol(message.DeleteToolbox.DspRedundancyRank, card, cardConnectionState.ToRedundancyStatus());
                }
            }
        }
    }
}
