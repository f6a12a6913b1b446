namespace PRIRORA.UIFramework.Sorter
{
	/// <summary>
	/// During initialization, a sorting class needs access to user settings for possible persisted sorting parameters.
	/// <para />This utility class provides the required settings for the sorting classes
	/// </summary>
	public abstract class BaseSorterUtils
	{
		/// <summary>Initializes a new instance.</summary>
		protected BaseSorterUtils()
		{
		}

		/// <summary>
		/// Stays null until a derived class assigns it; the two dictionary properties below
		/// dereference it, so reading them before then throws.
		/// </summary>
		private BaseSorterUserSettings sorterUserSettings = null;

		/// <summary>
		/// The sorting user settings of this class
		/// </summary>
		protected BaseSorterUserSettings BaseSorterUserSettings
		{
			set { sorterUserSettings = value; }
			get { return sorterUserSettings; }
		}
		

		/// <summary>The parameter by which filter group nodes are sorted (e.g. by designer count)</summary>
		public System.Collections.Generic.Dictionary<string, int> SortParametersCfg
		{
			// Returns the live dictionary, not a copy, so writes through it change the settings
			// object that gets serialized.
			get { return BaseSorterUserSettings.SortParametersCfg; }
		}

		/// <summary>The associated sorting order (ascending or descending)
		/// applied to the sort parameter of filter group nodes</summary>
		public System.Collections.Generic.Dictionary<string, int> SortOrdersCfg
		{
			get { return BaseSorterUserSettings.SortOrdersCfg; }
		}

		/// <summary>
		/// Updates the underlying user settings of this instance based on the given propery and key-value-pair
		/// </summary>
		/// <param name="property">The property to update.</param>
		/// <param name="key">The key corresponding to the dictionary property.</param>
		/// <param name="value">The new value.</param>
		public void SetSortingUserProperty(SortingUserSettingProperty property, string key, int value)
		{
			// Property values outside the two listed cases are ignored silently. Existing keys are
			// overwritten and missing keys are added.
			switch (property)
			{
				case SortingUserSettingProperty.SortParameterCfg:
					SortParametersCfg[key] = value;
					break;

				case SortingUserSettingProperty.SortOrderCfg:
					SortOrdersCfg[key] = value;
					break;
			}
		}
	}
}
