using System;
using System.Collections.Generic;
using PRIRORA.UtilsLib;

namespace PRIRORA.UIFramework.Sorter
{
	/// <summary>
	/// The base sorter for a sortable List. 
	/// The information about the used sorting order and sorting parameters is stored in the user settings.
	/// </summary>
	/// <typeparam name="TEnum">An enum used for defining the sort parameters</typeparam>
	public abstract class BaseSorter<TEnum> : ViewModel
	{
		private SortOrder sortOrder;
		private TEnum[] allowedSortParameters;
		private NaturalSortComparer naturalSortComparer = NaturalSortComparer.Ascending;
		private TEnum currentSortParam;
		private TEnum sortParam;
		private EventHandler sorterParametersChanged;

		#region ctor/dtor

		protected BaseSorter()
		{ }

		#endregion

		#region Fields/Properties

		protected TEnum[] AllowedSortParameters
		{
			get => allowedSortParameters;
			set => allowedSortParameters = value;
		}

		protected NaturalSortComparer NaturalSortComparer
		{
			get => naturalSortComparer;
			set => naturalSortComparer = value;
		}

		protected TEnum CurrentSortParam
		{
			get => currentSortParam;
			set => currentSortParam = value;
		}

		/// <summary>
		/// The current sort order
		/// </summary>
		public SortOrder SortOrder
		{
			get => sortOrder;
			protected set
			{
				if (sortOrder != value)
				{
					sortOrder = value;

					switch (value)
					{
						case SortOrder.Ascending:
							// Each case replaces the comparer only when the order really changes,
							// because of the equality check above; an order outside these four
							// leaves the previous comparer.
							NaturalSortComparer = NaturalSortComparer.Ascending;
							break;
						case SortOrder.Descending:
							NaturalSortComparer = NaturalSortComparer.Descending;
							break;
						case SortOrder.AscendingCaseSensitive:
							NaturalSortComparer = NaturalSortComparer.AscendingCaseSensitive;
							break;
						case SortOrder.DescendingCaseSensitive:
							NaturalSortComparer = NaturalSortComparer.DescendingCaseSensitive;
							break;
					}

					// The notification is raised only on an actual change, and IsReverseSort is
					// not notified here.
					OnPropertyChanged("SortOrder");
				}
			}
		}

		/// <summary>
		/// The current sort parameter. Sorting is done by this value.
		/// </summary>
		public TEnum SortParam
		{
			get => sortParam;
			protected set => sortParam = value;
		}

		/// <summary>
		/// Occurs when [filter parameters changed], i.e. the sort parameters OR sort order has changed.
		/// </summary>
		public event EventHandler SorterParametersChanged
		{
			add
			{
				EventHandler current = sorterParametersChanged;
				EventHandler original;
				do
				{
					original = current;
					var combined = (EventHandler)Delegate.Combine(original, value);
					// Lock-free add: retries until no other thread has changed the delegate
					// between the read and the swap.
					current = System.Threading.Interlocked.CompareExchange<EventHandler>(ref sorterParametersChanged, combined, original);
				} while (current != original);
			}
			remove
			{
				EventHandler current = sorterParametersChanged;
				EventHandler original;
				do
				{
					original = current;
					var reduced = (EventHandler)Delegate.Remove(original, value);
					// Same retry loop as add; removing a handler that is not subscribed leaves the
					// list unchanged.
					current = System.Threading.Interlocked.CompareExchange(ref sorterParametersChanged, reduced, original);
				} while (current != original);
			}
		}

		#endregion

		#region Methods
		/// <summary>
		/// Gets a value indicating whether values are filtered decreasing or increasing.
		/// </summary>
		/// <value><c>true</c> if this instance is currently filtered decreasing; otherwise, <c>false</c>.</value>
		public bool IsReverseSort => NaturalSortComparer == NaturalSortComparer.Descending || NaturalSortComparer == NaturalSortComparer.DescendingCaseSensitive;

		public void ApplySorting(TEnum parameter)
		{
			SortParam = parameter;
			// A new parameter always resets the order to Ascending, dropping any case-sensitive
			// order. Because the setter ignores equal values, SortOrder is not notified when it
			// was already Ascending, but IsReverseSort always is.
			SortOrder = SortOrder.Ascending;
			OnPropertyChanged("IsReverseSort");
			CallFilterParametersChanged();
		}
		#endregion


		/// <summary>
		/// Uses CurrentSortParam, which may differ from SortParam since ApplySorting only sets the
		/// latter.
		/// </summary>
		public string ValueName => CurrentSortParam.ToString();

		private List<string> validValueNames;

		private string description;

		/// <summary>
		/// An enumeration of strings indicating the values that represent the Sort Parameter
		/// </summary>
		public List<string> ValidValueNames
		{
			get => validValueNames;
			protected set => validValueNames = value;
		}

		/// <summary>
		/// A description of the Sorter
		/// </summary>
		public string Description
		{
			get => description;
			protected set => description = value;
		}

		protected void CallFilterParametersChanged()
		{
			// Reads the field once, so a handler removed at the same time does not cause a null
			// call.
			sorterParametersChanged?.Invoke(this, EventArgs.Empty);
		}

		protected void InvertSortOrder()
		{
			// Switches on the field but assigns through the property, so the comparer and the
			// change notification follow. An order outside these four is left unchanged.
			switch (sortOrder)
			{
				case SortOrder.Ascending:
					SortOrder = SortOrder.Descending;
					break;
				case SortOrder.Descending:
					SortOrder = SortOrder.Ascending;
					break;
				case SortOrder.AscendingCaseSensitive:
					SortOrder = SortOrder.DescendingCaseSensitive;
					break;
				case SortOrder.DescendingCaseSensitive:
					SortOrder = SortOrder.AscendingCaseSensitive;
					break;
			}
		}
	}
}
