namespace PRIRORA.Routing.ViewModels.MelleNor
{
	using PRIRORA.UIFramework;

	/// <summary>
	/// One cell of the XY routing grid (written from its callers, 259's grid view model and table
	/// builder and 258's grid control): the result of the source of column <see cref="ColumnAddress"/>
	/// for the destination of row <see cref="RowAddress"/>. A toggle asks for a change of its route
	/// (pending until the grid applies it).
	/// </summary>
	public class MelleNorDestination : ViewModel
	{
		private bool isChangeRequested;

		private bool isSelected;

		private bool isRangeSelectAvailable;

		public MelleNorDestination(RoutingQueryResultViewModel routingQueryResult, int columnAddress, int rowAddress)
		{
			RoutingQueryResult = routingQueryResult;
			ColumnAddress = columnAddress;
			RowAddress = rowAddress;
		}

		/// <summary>
		/// The destination's result in the query of the column's source.
		/// </summary>
		public RoutingQueryResultViewModel RoutingQueryResult { get; private set; }

		/// <summary>
		/// The index of the source in the full source list.
		/// </summary>
		public int ColumnAddress { get; private set; }

		/// <summary>
		/// The index of the destination in the full destination list.
		/// </summary>
		public int RowAddress { get; private set; }

		/// <summary>
		/// Where the cell was last drawn in the visible window.
		/// </summary>
		public int MostRecentColumn { get; set; }

		public int MostRecentRow { get; set; }

		/// <summary>
		/// True while the source is routed to the destination.
		/// </summary>
		public bool IsRouted
		{
			get { return RoutingQueryResult.MostNestedWrappedQueryResult.SubjectIsRouted; }
		}

		/// <summary>
		/// A change of the route is pending.
		/// </summary>
		public bool IsChangeRequested
		{
			get { return isChangeRequested; }
			set
			{
				if (isChangeRequested == value) return;
				isChangeRequested = value;
				OnPropertyChanged("IsChangeRequested");
			}
		}

		public bool IsSelected
		{
			get { return isSelected; }
			set
			{
				if (isSelected == value) return;
				isSelected = value;
				OnPropertyChanged("IsSelected");
			}
		}

		/// <summary>
		/// The cell is the anchor of a range selection.
		/// </summary>
		public bool IsRangeSelectAvailable
		{
			get { return isRangeSelectAvailable; }
			set
			{
				if (isRangeSelectAvailable == value) return;
				isRangeSelectAvailable = value;
				OnPropertyChanged("IsRangeSelectAvailable");
			}
		}

		/// <summary>
		/// Asks for a change of the route, or takes the request back; a restricted destination takes
		/// none.
		/// </summary>
		public void OnToggleRequested()
		{
			if (RoutingQueryResult.IsRestricted && !IsChangeRequested)
			{
				return;
			}

			IsChangeRequested = !IsChangeRequested;
		}
	}
}
