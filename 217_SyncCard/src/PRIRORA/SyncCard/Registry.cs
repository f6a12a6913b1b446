/*
 * Keeps one process-wide table of MultiFormatIoCard instances, keyed by their
 * OrderDirectoryAndClearCommand string and guarded by a single lock. Register adds a card only
 * when its key is new, then raises RegisteredInstance after releasing the lock. Unregister removes
 * by key and raises no event. Cards and OnlineCards return array snapshots taken under the lock,
 * so callers can enumerate them while registrations change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SyncCard;

namespace PRIRORA.SyncCard
{
    public sealed class Registry
    {
        public class RegistrationEventArgs : EventArgs
        {
            readonly MultiFormatIoCard m_card;

            public RegistrationEventArgs(MultiFormatIoCard card)
            {
                m_card = card;
            }

            public MultiFormatIoCard Card { get { return m_card; } }
        }

        #region Singleton members
        private Registry() { }

        /// <summary>
        /// With the default Lazy mode, the single Registry is created once, on first access to
        /// Instance, even when threads race.
        /// </summary>
        private static readonly System.Lazy<Registry> instance = new System.Lazy<Registry>(() => new Registry());

        public static Registry Instance { get { return instance.Value; } }
        #endregion

        public event EventHandler<RegistrationEventArgs> RegisteredInstance;

        private readonly object m_cardsSync = new object();
        private readonly Dictionary<string, MultiFormatIoCard> m_cards = new Dictionary<string, MultiFormatIoCard>();

        public MultiFormatIoCard[] Cards {
            get {
                lock (m_cardsSync)
                {
                    return m_cards.Values.ToArray();
                }
            }
        }

        public MultiFormatIoCard[] OnlineCards {
            get
            {
                lock (m_cardsSync)
                {
                    return m_cards.Values.Where(card => card.IsOnline).ToArray();
                }
            }
        }

        internal bool Register(MultiFormatIoCard card)
        {
            lock (m_cardsSync)
            {
                // A duplicate key returns false, keeps the existing card and raises no event.
                if (m_cards.ContainsKey(card.OrderDirectoryAndClearCommand))
                    return false;

                m_cards.Add(card.OrderDirectoryAndClearCommand, card);
            }
            // Raised after the lock is released, so handlers run without holding m_cardsSync and
            // do not block other threads using the registry.
            OnRegisteredInstance(new RegistrationEventArgs(card));
            return true;
        }

        internal bool Unregister(string key)
        {
            lock (m_cardsSync)
            {
                MultiFormatIoCard card;
                if (!m_cards.TryGetValue(key, out card))
                    return false;

                m_cards.Remove(key);
            }
            return true;
        }

        /// <summary>
        /// Returns null when no card is registered under the key.
        /// </summary>
        internal MultiFormatIoCard FindByKey(string key)
        {
            lock (m_cardsSync)
                return m_cards.ContainsKey(key) ? m_cards[key] : null;
        }

        void OnRegisteredInstance(RegistrationEventArgs e)
        {
            // Copied to a local so a handler unsubscribing on another thread between the null
            // check and the call cannot cause a null invocation.
            var handler = RegisteredInstance;
            if (handler != null)
                handler(this, e);
        }
    }
}
