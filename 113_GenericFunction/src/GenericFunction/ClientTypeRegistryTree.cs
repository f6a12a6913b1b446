/*
 * Abstract base over ResourceStreamRegistryTree whose only added member, FindServer, always yields
 * an empty sequence.
 */
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.GenericFunctionLib
{
	internal abstract class ClientTypeRegistryTree : ResourceStreamRegistryTree
	{
		#region Constructors

		protected ClientTypeRegistryTree()
		{
		}

		#endregion

		#region Prcpty

		public IEnumerable<PathInfoRegistryTree> FindServer { get { return Enumerable.Empty<PathInfoRegistryTree>(); } }

		#endregion

	}
}
