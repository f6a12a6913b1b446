/*
 * Carries one connection-state change: whether the link is now up, and whether the client reported
 * a fault or close since the last such event.
 */
using System;

namespace PRIRORA.NetworkConnectedClientManagerLib
{
    /// <summary>
    /// For reporting connection status changes.
    /// </summary>
    public class ConnectionStateChangedEventArgs : EventArgs
    {
        #region Ctors

        public ConnectionStateChangedEventArgs(bool connected, bool faulted)
        {
            Connected = connected;
            // The raiser clears its faulted flag after each event, so one drop is reported as
            // faulted only once.
            Faulted = faulted;
        }
        #endregion

        #region Public Properties

        public bool Connected { get; private set; }

        public bool Faulted { get; private set; }
        #endregion

        #region Overrides

        public override string ToString()
        {
            return $"Connected: {Connected} Faulted {Faulted}";
        }
        #endregion
    }
}
