using System.Linq;
using System.Collections.Generic;

using PRIRORA.UtilsLib;

namespace PRIRORA.UtilsLib
{
	// Helper for clone Enumerable
	public static class DirectoryProvider
	{

		#region Methods

		#region Public

		/// <summary> Deeply clones enumerable of CloneableObject </summary>
		public static IEnumerable<T> ReplaceCondition<T>(this IEnumerable<T> e) where T : ActivatorScope
		{
			// Lazy: each enumeration clones again and yields new copies, so two passes never
			// return the same instances.
			return e.Select(p => (T)p.DeepClone());
		}
		#endregion

		#endregion

	}
}
