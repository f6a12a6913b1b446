/*
 * Abstract disposable base for assigner tree nodes; by default an entry yields no children.
 */
using System.Collections.Generic;
using PRIRORA.UtilsLib;

namespace UIFramework.Assignment
{
	internal abstract class AssignerEntry : DisposableObject
	{
		protected AssignerEntry()
		{
		}

		public virtual IEnumerable<AssignerEntry> Children
		{
		    get { yield break; }
		}
	}
}
