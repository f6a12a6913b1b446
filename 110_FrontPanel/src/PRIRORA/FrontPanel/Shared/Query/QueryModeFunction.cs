/*
 * An enum-valued function that holds the query mode for one location, wired to an assigner
 * function that shows it as an enum, showfile storage under Misc and no grouping. When the value
 * changes, UpdateHardware clears the current query and then applies the chosen mode both to the
 * stored location and to its dry counterpart.
 */
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.FrontPanel.Shared.Query;
using PRIRORA.DisplayUtils;

namespace PRIRORA.FrontPanel.Shared.Query
{
	class QueryModeFunction : EnumGenericFunction<QueryMode>
	{
		public QueryModeFunction(string objectName, AssignerRegularity projectItemType, int group, int regular, EnumValueEventArgs<QueryMode> enumValueEventArgs, AssignerRegularity inculdedLocation)
			: base(enumValueEventArgs, null, false)
		{
			PathType = inculdedLocation;

			SetFunctions(new EnumGenericAssignerFunction<QueryMode>(objectName, projectItemType, group, regular, s_children, this, DisplayAs.DisplayAsEnum),
						 new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.Misc),
						 new NoGenericGrouping(this));
		}

		static readonly string[] s_children = { "Mode", "Query Mode" };

		public AssignerRegularity PathType { get; private set; }

		protected override void UpdateHardware()
		{
			// ToDry derives the second location from PathType, so one change of mode is written to
			// two locations.
			AssignerRegularity dryLocation = AssignerRegularityHelper.ToDry(PathType);
			// The current query is ended before either mode is set.
			Singleton<QueryManager>.Instance.Unquery();
			Singleton<QueryManager>.Instance.SetQueryMode(PathType, CurrentEnumValue.EnumValue);
			Singleton<QueryManager>.Instance.SetQueryMode(dryLocation, CurrentEnumValue.EnumValue);
		}
	}
}
