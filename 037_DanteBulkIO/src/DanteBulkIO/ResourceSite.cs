/*
 * Abstract base that implements IProvidesDanteVirtualTieLinesAddress only explicitly, and its
 * address getter always throws NotSupportedException.
 */
using System;
using PRIRORA.DanteBulkIO;
using PRIRORA.SolraLor;


namespace DanteBulkIO
{
	internal abstract class ResourceSite : IProvidesDanteVirtualTieLinesAddress
	{
		#region Construction

		protected ResourceSite()
		{
		}

		#endregion
		#region IProvidesDanteVirtualTieLinesAddress

		Address IProvidesDanteVirtualTieLinesAddress.DanteVirtualTieLinesAddress
		{
			get { throw new NotSupportedException(); }
		}

		#endregion
	}
}
