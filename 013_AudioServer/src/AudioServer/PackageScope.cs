/*
 * A real-valued knob function shown in milliseconds that forwards hardware updates to a
 * QueueDesigner. It uses the shared dynamics attack legends, defaults to 1, passes 0.3 and 100 to
 * the base, stores its value as an offset and links to master/slave grouping.
 */
using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
	internal class PackageScope : RealGenericFunction
	{
		protected override void UpdateHardware()
		{
			geometricRatio.SearchFunction();
		}

		static readonly RealValueEventArgs outputLength = new RealValueEventArgs(1);

		/// <summary>
		/// In this constructor urlAdd comes before dataValidator, which is the reverse of the
		/// sibling classes, so arguments must be passed in this order.
		/// </summary>
		public PackageScope(string valueReference, int urlAdd, AssignerRegularity dataValidator, int seed, QueueDesigner position)
			: base(outputLength, 0.3, 100, double.NaN, double.NaN)
		{
			geometricRatio = position;
			SetFunctions(new KnobGenericAssignerFunction(valueReference, dataValidator, urlAdd, seed, DisplayAs.Milliseconds, StandardLegends.DynAttackLegends, this, false, ScaleType.Linear, double.NaN, double.NaN, 1, DisplayUnits.Metric, KnobGenericAssignerFunction.LinkBehaviour.Disabled, false, false), new OffsetRealSnapshotStorageGenericStorage(this, position.AutoSection), new LinkToMasterSlaveGenericGrouping(this));
		}
		readonly QueueDesigner geometricRatio;
	}
}
