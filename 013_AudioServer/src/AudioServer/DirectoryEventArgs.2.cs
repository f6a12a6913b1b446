/*
 * A real-valued knob function that forwards hardware updates to a BitmapScope. The public
 * constants lineHandle and urlSet are passed as the base's two bounds arguments, and the default
 * is 4. AllocateControl rescales the current value so that lineHandle maps to 0 and urlSet maps to
 * 100.
 */
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
	internal class DirectoryEventArgs : RealGenericFunction
	{
		/// <summary>
		/// This constant is public so that callers can use the same figures the base constructor
		/// receives.
		/// </summary>
		public const double lineHandle = 1;
		public const double urlSet = 11;

		protected override void UpdateHardware()
		{
			handleCollection.RegisterPage();
		}

		/// <summary>
		/// Subtracting 1 and dividing by 10 (urlSet minus lineHandle) before multiplying by 100
		/// gives a percentage. For example, 1 gives 0, the default 4 gives 30, and 11 gives 100.
		/// </summary>
		public double AllocateControl => 100 * (CurrentRealValue.RealValue - 1) / 10;

		public DirectoryEventArgs(string valueReference, AssignerRegularity dataValidator, int urlAdd, int seed, BitmapScope position)
			: base(DefaultValue, lineHandle, urlSet, double.NaN, double.NaN)
		{
			handleCollection = position;
			SetFunctions(new KnobGenericAssignerFunction(valueReference, dataValidator, urlAdd, seed, DisplayAs.OffsetDisplay1DecimalPlace, NotShownLegend, this, false, ScaleType.Linear, double.NaN, double.NaN, 1, DisplayUnits.Metric, KnobGenericAssignerFunction.LinkBehaviour.Disabled, false, false), new OffsetRealSnapshotStorageGenericStorage(this, position.AutoSection), new OffsetRelativeMasterSlaveGenericGrouping(this, null));
		}
		readonly BitmapScope handleCollection;

		static readonly string[] NotShownLegend = { "Drv", "Drive" };
		static readonly RealValueEventArgs DefaultValue = new RealValueEventArgs(4);
	}
}
