/*
 * A real-valued knob function that forwards hardware updates to a TemplateDesigner. The base
 * receives -180 and 180, with 0 as the default. The value is shown to one decimal place on a
 * linear scale, stored as an offset in the designer's AutoSection snapshots, and grouped by
 * offset.
 */
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
	internal class ConfigTable : RealGenericFunction
	{
		protected override void UpdateHardware()
		{
			templateDesigner.BuildDatabase();
		}

		public ConfigTable(string valueReference, AssignerRegularity dataValidator, int urlAdd, int seed, TemplateDesigner position)
			: base(DefaultValue, -180, 180, double.NaN, double.NaN)
		{
			templateDesigner = position;
			// The position argument must not be null, because position.AutoSection is read while
			// the storage is built.
			SetFunctions(new KnobGenericAssignerFunction(valueReference, dataValidator, urlAdd, seed, DisplayAs.OffsetDisplay1DecimalPlace, NotShownLegend, this, false, ScaleType.Linear, double.NaN, double.NaN, 1, DisplayUnits.Metric, KnobGenericAssignerFunction.LinkBehaviour.Disabled, false, false), new OffsetRealSnapshotStorageGenericStorage(this, position.AutoSection), new OffsetRelativeMasterSlaveGenericGrouping(this, null));
		}
		readonly TemplateDesigner templateDesigner;

		static readonly string[] NotShownLegend = { "Roll" };
		static readonly RealValueEventArgs DefaultValue = new RealValueEventArgs(0);
	}
}
