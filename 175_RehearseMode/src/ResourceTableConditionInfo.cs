/*
 * Event data carrying an address array. The constructor keeps the caller's array as is, while the
 * getter returns a fresh shallow copy on each read.
 */
using System;
using PRIRORA.SolraLor;

namespace RehearseMode {
    sealed class ResourceTableConditionInfo : EventArgs {
        private readonly Address[] addresses;

        public ResourceTableConditionInfo (Address[] addresses) {
            this.addresses = addresses;
        }

        /// <summary>
        /// Gets a copy of the address array.
        /// </summary>
        public Address[] DisconnectNetwork {
            get {
                return (Address[]) this.addresses.Clone ();
            }
        }
    }
}
