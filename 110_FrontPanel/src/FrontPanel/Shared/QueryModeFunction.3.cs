/*
 * Enum switch over QueryMode, published through an assigner enum function, saved in the showfile
 * and left ungrouped. On each hardware update it first clears any active query through the
 * QueryManager singleton. It then applies the current mode to its own path type and to the
 * matching dry path.
 */
using PRIRORA.AssignerLib;
using PRIRORA.FrontPanel.Shared.Query;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using QueryMode = PRIRORA.NetworkTypes.QueryMode;

namespace FrontPanel.Shared
{
	/// <summary>
	/// Switch that follows query mode.
	/// </summary>
	class QueryModeFunction : EnumGenericFunction<QueryMode>
	{
		public QueryModeFunction(string handlerName, AssignerRegularity priority, int order, int ordinal, EnumValueEventArgs<QueryMode> defaultValue, AssignerRegularity pathType)
			: base(defaultValue)
		{
			// Assigned before SetFunctions, so the path type is in place before the function is
			// registered.
			PathType = pathType;
			SetFunctions(new EnumGenericAssignerFunction<QueryMode>(handlerName, priority, order, ordinal, new[] { "Mode", "Query Mode" }, this, DisplayAs.DontKnowYet),
						 new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.When),
						 new NoGenericGrouping(this));
		}

		private AssignerRegularity pathType;

		public AssignerRegularity PathType
		{
			get { return pathType; }
			private set { pathType = value; }
		}

		protected override void UpdateHardware()
		{
			// Unlike ShowModeFunction, the dry path is updated on every call here, with no
			// HasDryPaths check.
			AssignerRegularity dryPath = AssignerRegularityHelper.ToDry(PathType);

			Singleton<QueryManager>.Instance.Unquery();
			Singleton<QueryManager>.Instance.SetQueryMode(PathType, CurrentEnumValue.EnumValue);
			Singleton<QueryManager>.Instance.SetQueryMode(dryPath, CurrentEnumValue.EnumValue);
		}
	}
}
