/*
 * Gives subclasses an explicit implementation of the virtual tie lines address property that
 * reports the address as unavailable by throwing NotSupportedException.
 */
using System;
using PRIRORA.DanteBulkIO;
using PRIRORA.SolraLor;

namespace DanteBulkIO
{
	internal abstract class VirtualTieLinesAddressProviderBase : IProvidesDanteVirtualTieLinesAddress
	{
		protected VirtualTieLinesAddressProviderBase()
		{
		}

		Address IProvidesDanteVirtualTieLinesAddress.DanteVirtualTieLinesAddress
		{
			get { throw new NotSupportedException(); }
		}
	}
}
