/*
 * Event data for a batch of addresses; each read of SaveStream returns a fresh shallow copy.
 */
using System;
using PRIRORA.SolraLor;

namespace RehearseMode
{
    sealed class PageManagerSymbolSite : EventArgs
    {
        #region Private fields
        private readonly Address[] cachedAddresses;
        #endregion

        #region Constructors
        public PageManagerSymbolSite(Address[] cachedAddresses)
        {
            // The caller's array is stored as given, not copied.
            this.cachedAddresses = cachedAddresses;
        }
        #endregion

        #region Public properties
        public Address[] SaveStream
        {
            get
            {
                return (Address[])cachedAddresses.Clone();
            }
        }
        #endregion
    }
}
