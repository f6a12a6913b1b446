/*
 * Enum switch over ShowMode, published through an assigner enum function, saved in the showfile
 * and left ungrouped. A hardware update clears any active query and applies the current show mode
 * to the path type. It repeats this for the dry path only when the options report that dry paths
 * exist.
 */
using PRIRORA.AssignerLib;
using PRIRORA.FrontPanel.Shared.Query;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using Mode = PRIRORA.NetworkTypes.ShowMode;

namespace FrontPanel.Shared
{
	/// <summary>
	/// Switch that follows show mode.
	/// </summary>
	class ShowModeFunction : EnumGenericFunction<Mode>
	{
		public ShowModeFunction(string handlerName, AssignerRegularity priority, int order, int ordinal, EnumValueEventArgs<Mode> defaultValue, AssignerRegularity pathType)
			: base(defaultValue)
		{
			PathType = pathType;
			SetFunctions(new EnumGenericAssignerFunction<Mode>(handlerName, priority, order, ordinal, new[] { "Mode", "Show Mode" }, this, DisplayAs.DontKnowYet),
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
			Singleton<QueryManager>.Instance.Unquery();
			Singleton<QueryManager>.Instance.SetShowMode(PathType, CurrentEnumValue.EnumValue);

			// Dry paths are optional here; with none configured, only the main path gets the mode.
			if (Options.Options.HasDryPaths)
			{
				AssignerRegularity dryPath = AssignerRegularityHelper.ToDry(PathType);
				Singleton<QueryManager>.Instance.SetShowMode(dryPath, CurrentEnumValue.EnumValue);
			}
		}
	}
}
