/*
 * Abstract disposable base for resolver tree nodes; by default a node reports no children, and
 * group resolvers override that.
 */
using System.Collections.Generic;
using PRIRORA.UtilsLib;

namespace UIFramework.Assignment
{
	internal abstract class GroupScopeMemoryResolver : DisposableObject
	{
		protected GroupScopeMemoryResolver()
		{	}

		/// <summary>
		/// Immediate children.
		/// </summary>
		public virtual IEnumerable<GroupScopeMemoryResolver> EnableNodeAndJoinDirectory
		{
			get { yield break; }
		}
	}
}
