/*
 * Abstract base that implements the virtual tie-lines address interface without supplying an
 * address.
 */
namespace DanteBulkIO
{
	using PRIRORA.SolraLor;
	using PRIRORA.DanteBulkIO;
	using System;

	abstract internal class ReferenceInfo : IProvidesDanteVirtualTieLinesAddress
	{
		protected ReferenceInfo()
		{
		}

		#region interface -----------------------------------------------------

		Address IProvidesDanteVirtualTieLinesAddress.DanteVirtualTieLinesAddress
		{
			// Any read through the interface throws NotSupportedException.
			get { throw new NotSupportedException(); }
		}
		#endregion
	}
}
