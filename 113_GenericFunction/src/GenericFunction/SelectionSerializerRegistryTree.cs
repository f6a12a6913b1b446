/*
 * Numeric editor function for a toolbox-table source. When the source is also a
 * DeviceTypeRegistryTree, it copies that source's ValidValues into its prepare data each time the
 * data is collated.
 */
namespace PRIRORA.GenericFunctionLib
{
	using PRIRORA.NetworkTypes;

	public class SelectionSerializerRegistryTree : ComponentEditorRegistryTree
	{
		readonly DeviceTypeRegistryTree restrictedSource;

		public SelectionSerializerRegistryTree(
			FunctionId functionId,
			DisplayAs displayAs,
			string[] labels,
			ToolboxTableRegistryTree source,
			bool flag = false,
			ScaleType scaleType = ScaleType.Linear,
			double minimum = double.NaN,
			double maximum = double.NaN,
			double step = 1,
			DisplayUnits units = DisplayUnits.SpaceSeparated)
			: base(functionId, displayAs, labels, source, flag, scaleType, minimum, maximum, step, units)
		{
			// For any other source type this is null, and CollatePrepareData then leaves
			// ValidValues unset.
			restrictedSource = source as DeviceTypeRegistryTree;
		}

		public SelectionSerializerRegistryTree(
			string name,
			AssignerRegularity regularity,
			int group,
			int number,
			DisplayAs displayAs,
			string[] labels,
			ToolboxTableRegistryTree source,
			bool flag = false,
			ScaleType scaleType = ScaleType.Linear,
			double minimum = double.NaN,
			double maximum = double.NaN,
			double step = 1,
			DisplayUnits units = DisplayUnits.SpaceSeparated)
			: this(new FunctionId(name, regularity, group, number), displayAs, labels, source, flag, scaleType, minimum, maximum, step, units)
		{
		}
		
		protected override void CollatePrepareData()
		{
			// Existing prepare data is reused only if it is already restricted. Otherwise it is
			// replaced, discarding prepare data of any other type.
			var prepareData = PrepareData as RestrictedRealPrepareEventArgs;
			if (prepareData == null)
			{
				prepareData = new RestrictedRealPrepareEventArgs();
				PrepareData = prepareData;
			}

			if (restrictedSource != null)
			{
				prepareData.ValidValues = restrictedSource.ValidValues;
			}

			// The base runs last, so it works on the restricted prepare data filled in above.
			base.CollatePrepareData();
		}
	}
}
