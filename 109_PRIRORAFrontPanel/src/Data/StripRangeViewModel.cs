using PRIRORA.UIFramework.Assigner;
using System.Linq;
using System.Collections.ObjectModel;

namespace PRIRORA.FrontPanel.Data
{
	/// <summary>
	/// View-model representing a range of strips.
	/// </summary>
	public class StripRangeViewModel : ContainerViewModel
	{
		public const int FirstStripNumber = 1;

		int m_count;

		public StripRangeViewModel()
		{
		}

		/// <summary>
		/// The number of strips in this range.
		/// </summary>
		public int Count
		{
			get { return m_count; }
			set
			{
				// Zero counts as unset, so the count can be set once only; setting zero leaves it
				// unset and builds an empty range.
				if( m_count != default( int ) )
				{
					throw new System.InvalidOperationException( "Strip count has already been set" );
				}
				m_count = value;
				BuildStrips();
			}
		}

		/// <summary>
		/// Each of the strip view-models in this range.
		/// </summary>
		public ReadOnlyCollection<StripViewModel> Strips { get; private set; }

		void BuildStrips()
		{
			// Strips are numbered from FirstStripNumber, so a count of 4 gives strips 1 to 4.
			AddChildren(
				(Strips = new ReadOnlyCollection<StripViewModel>(
					Enumerable.Range( FirstStripNumber, Count )
					.Select( n => new StripViewModel() { Number = n } )
					.ToArray() )
				)
			);
		}
	}
}
