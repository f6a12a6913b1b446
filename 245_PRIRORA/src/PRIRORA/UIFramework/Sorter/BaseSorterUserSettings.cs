using System.Collections.Generic;
using PRIRORA.UtilsLib;

namespace PRIRORA.UIFramework.Sorter
{
	/// <summary>
	/// Stores the sort settings in the User config.
	/// </summary>
	public sealed class BaseSorterUserSettings : FileSerializableObject<BaseSorterUserSettings>
	{
		/// <summary>
		/// Settings hold enum values as ints, so casting them back depends on these ints being
		/// valid values of the sorter's enum.
		/// </summary>
		public const int DefaultSortParam = 1;
		public const int DefaultSortOrder = 1;

		#region ctor/dtor

		public BaseSorterUserSettings()
		{
			// Both maps start empty, so a key that is missing falls back to the defaults above.
			SortParametersCfg = new Dictionary<string, int>();
			SortOrdersCfg = new Dictionary<string, int>();
		}

		#endregion

		/// <summary>
		/// Defines currently used SortParameters per ViewModel. Maps {viewModelType_SorterType, TSortParam}.
		/// 
		/// For example: {"ApplicationViewModel_MySorter", MySorterSortParam.Name}
		/// </summary>
		private Dictionary<string, int> sortParametersCfg;
		public Dictionary<string, int> SortParametersCfg
		{
			get => sortParametersCfg;
			set => sortParametersCfg = value;
		}

		/// <summary>
		/// Defined currently used sort orders. Maps {viewModelType_SorterType, SortOrder}.
		/// 
		/// For example: {"ApplicationViewModel_MySorter", SortOrder.AscendingCaseSensitive}
		/// </summary>
		private Dictionary<string, int> sortOrdersCfg;
		public Dictionary<string, int> SortOrdersCfg
		{
			get => sortOrdersCfg;
			set => sortOrdersCfg = value;
		}
	}
}
