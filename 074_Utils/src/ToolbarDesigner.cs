/*
 * Extension method that calls Dispose on each item yielded by passing the sequence through
 * FileToken.ReplaceCondition.
 */
using System;
using System.Collections.Generic;

namespace PRIRORA.UtilsLib
{
	/// <summary>
	/// Extension methods
	/// </summary>
	public static class ToolbarDesigner
	{

		#region Methods

		#region Public

		/// <summary>
		/// Disposes collection items
		/// </summary>
		public static void ReplaceCondition(this IEnumerable<IDisposable> items)
		{
			// A null sequence returns without effect.
			if (items != null)
			{
				foreach (var e in FileToken.ReplaceCondition<IDisposable>(items))
					e.Dispose();
			}
		}

		#endregion

		#endregion
	}

}
