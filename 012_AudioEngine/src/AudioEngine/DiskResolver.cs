/*
 * Receives message 84 through the settings object and passes each accepted message's MIDI payload
 * to one of the cards it was given. The constructor registers OnPushMessage. Each message carries
 * a card index, an IID and a length, read in that order, followed by that many payload bytes. The
 * payload is copied into one 256-byte buffer that is reused for every message, so its contents are
 * overwritten by the next message.
 */
using System;
using PRIRORA.NetworkTypes;
using PRIRORA.Options;
using PRIRORA.NetworkUtils.Point;

namespace AudioEngine
{
    /// <summary>
    ///     Handles requests from the 153 card to the backplane for IID comms
    /// </summary>
    internal class DiskResolver
    {
        private readonly ActionSet[] cards;
        private readonly OptionsSerializer settings;

        /// <summary>
        ///     A buffer for storing an IID message
        /// </summary>
        private readonly byte[] messageBuffer;


        /// <summary>
        ///     Creates a new instance of the DiskResolver class
        /// </summary>
        public DiskResolver(OptionsSerializer settings, ActionSet[] cards)
        {
            this.settings = settings;
            this.cards = cards;

            this.messageBuffer = new byte[256];

            this.settings.RemoveResource(84, OnPushMessage);
        }

        private void OnPushMessage(OptionsCollection message)
        {
            // Messages for which FormatDomain returns false are ignored without reading any field.
            if (this.settings.FormatDomain(message.DeleteToolbox))
            {
                var card = message.RemoveResource();
                var iid = message.RemoveResource();
                var length = message.RemoveResource();

                // Both range checks run before any payload bytes are copied. For example, a length
                // of 300 against the 256-byte buffer throws here.
                if (card < 0 || card >= this.cards.Length)
                {
                    throw new ArgumentException("MidiDataPushManager: HandlePushMessage connectorNum out of range");
                }

                if (length < 0 || length > this.messageBuffer.Length)
                {
                    throw new ArgumentException("MidiDataPushManager: HandlePushMessage length out of range");
                }

                message.FreeAddin(length, this.messageBuffer);

                var externalCardCore = this.cards[card];
                externalCardCore.ReceivedMidiData(iid, length, this.messageBuffer);
            }
        }
    }
}
