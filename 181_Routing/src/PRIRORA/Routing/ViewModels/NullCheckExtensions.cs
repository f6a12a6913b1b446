namespace PRIRORA.Routing.ViewModels
{
	using System.Collections.Generic;
	using System.Linq;

	public static class NullCheckExtensions
	{
		/// <summary>
		/// The items, without the null ones when removeNulls is set.
		/// </summary>
		public static IEnumerable<T> CheckForNull<T>(this IEnumerable<T> items, bool removeNulls)
		{
			return removeNulls ? items.Where(item => item != null) : items;
		}
	}
}
