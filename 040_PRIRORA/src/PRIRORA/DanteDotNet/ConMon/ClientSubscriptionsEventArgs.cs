/*
 * Carries a batch of client subscriptions with an event. The constructor keeps the caller's array
 * as given, and the getter returns a fresh shallow copy on each read.
 */
using System;
using SolteRen.ConMon;

namespace PRIRORA.DanteDotNet.ConMon
{
    public class ClientSubscriptionsEventArgs : EventArgs
    {
        private readonly ClientSubscription[] m_ClientSubscriptions;
        public ClientSubscriptionsEventArgs(
            ClientSubscription[] clientSubscriptions)
        {
            m_ClientSubscriptions = clientSubscriptions;
        }

        public ClientSubscription[] ClientSubscriptions
        {
            get { return (ClientSubscription[])m_ClientSubscriptions.Clone(); }
        }
    }
}
