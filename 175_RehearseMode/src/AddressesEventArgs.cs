/*
 * Event data carrying a set of addresses, handed out as a fresh copy on each read.
 */
namespace RehearseMode
{
	using System;
	using PRIRORA.SolraLor;

	sealed class AddressesEventArgs : EventArgs
	{
		readonly Address[] addresses;
		
		public AddressesEventArgs (Address[] addresses)
		{
			this.addresses = addresses;
		}
	
		public Address[] Addresses
		{
			// Clone makes a shallow copy, so a reader can replace entries without touching the
			// stored array.
			get { return (Address[])this.addresses.Clone(); }
		}
	}
}
