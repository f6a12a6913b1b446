/*
 * Abstract disposable base for tree nodes; a node yields no children unless a subclass overrides
 * Children.
 */
using System.Collections.Generic;

using PRIRORA.UtilsLib;

namespace UIFramework.Assignment
{
	internal abstract class ControlContainer : DisposableObject
	{
		protected ControlContainer()
		{
		}

		public virtual IEnumerable<ControlContainer> Children
		{
			get { yield break; }
		}
	}
}
