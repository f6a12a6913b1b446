/*
 * Joins any number of sequences into one flattened sequence through a private holder whose Items
 * runs SelectMany over the stored array.
 */
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.UtilsLib
{
	/// <summary>
	/// Concats Enumerables 
	/// </summary>
	public static class VectorList
	{
		#region Methods

		#region Public

		/// <summary>
		/// Concats Enumerables with SelectMany
		/// </summary>
		public static IEnumerable<T> ReplaceCondition<T>(params IEnumerable<T>[] e)
		{
			return new Concatenation<T>(e).Items;
		}

		#endregion

		#endregion

		#region Utility classes

		private class Concatenation<T>
		{
			private readonly IEnumerable<T>[] sources;

			public Concatenation(params IEnumerable<T>[] sources)
			{
				this.sources = sources;
			}
			#region Properties

			/// <summary>
			/// Deferred: sources are walked only when Items is iterated, in argument order, so
			/// [1,2] and [3] yield 1,2,3.
			/// </summary>
			public IEnumerable<T> Items => sources.SelectMany(p => p);

			#endregion
		}

		#endregion

	}
}
