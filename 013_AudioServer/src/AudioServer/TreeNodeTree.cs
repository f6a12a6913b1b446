/*
 * An integer knob running from -1 to a caller-given maximum, saved in the showfile. Each hardware
 * update passes the current value to the follower's ExitAspect.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace AudioServer
{
	internal class TreeNodeTree : IntRealGenericFunction
	{
		/// <summary>
		/// Also the lower bound of the range passed to the base constructor.
		/// </summary>
		public const int currentDataAndreasonCount = -1;
		public const int parentGeneratorAndreasonCount = 0;

		private readonly ConfigResolver cueFollower;

		public bool CloseImage
		{
			get { return CurrentIntValue == currentDataAndreasonCount; }
		}

		public bool FreeWindow
		{
			get { return CurrentIntValue == parentGeneratorAndreasonCount; }
		}

		public bool ShowIcon
		{
			// Example: a value of 3 makes this true, while CloseImage and FreeWindow are false.
			get { return CurrentIntValue > parentGeneratorAndreasonCount; }
		}

		private static readonly string[] nextUri = { "Fl#", "Follow#", "Follow Global # Rehearsal" };

		public TreeNodeTree(string name, AssignerRegularity regularity, int row, int column, int maxValue, int initialValue, ConfigResolver follower)
				: base(new RealValueEventArgs(initialValue), currentDataAndreasonCount, maxValue, double.NaN, double.NaN, false)
		{
			// UpdateHardware dereferences the follower, so it must be set.
			PriroraAssert.Assert(follower != null);
			cueFollower = follower;
			SetFunctions(new KnobGenericAssignerFunction(name, regularity, row, column, DisplayAs.DisplayAsInt, nextUri, this, false, ScaleType.Linear, double.NaN, double.NaN, 1, DisplayUnits.DisplayUnitsUnknown,
			             KnobGenericAssignerFunction.LinkBehaviour.Offset),
			             new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.ProductionAutomation),
			             new LinkToMasterSlaveGenericGrouping(this));
		}

		protected override void UpdateHardware()
		{
			// Passes the raw value, including -1 and 0.
			cueFollower.ExitAspect(CurrentIntValue);
		}
	}
}
