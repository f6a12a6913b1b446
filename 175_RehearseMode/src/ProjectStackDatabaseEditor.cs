/*
 * Event data holding an address array whose getter returns a fresh copy on each call, so callers
 * cannot alter the stored array.
 */
using System;
using PRIRORA.SolraLor;

namespace RehearseMode
{
    internal sealed class ProjectStackDatabaseEditor : EventArgs
    {
        private readonly Address[] addresses;
        public ProjectStackDatabaseEditor(Address[] addresses)
        { this.addresses = addresses; }
        public Address[] ExtractControl { get { return (Address[])addresses.Clone(); } }
    }
}
