namespace PRIRORA.UtilsLib
{
	using System.Collections.Generic;
	using System.Collections.ObjectModel;

	public static class ObservableCollectionExtensions
	{
		/// <summary>
		/// A read-only observable view over a new observable collection holding the items, in
		/// their order.
		/// </summary>
		public static ReadOnlyObservableCollection<T> BuildReadOnlyObservableCollection<T>(this IEnumerable<T> items)
		{
			return new ReadOnlyObservableCollection<T>(new ObservableCollection<T>(items));
		}
	}
}
