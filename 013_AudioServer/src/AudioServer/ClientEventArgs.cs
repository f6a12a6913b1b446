/*
 * A real-valued knob function shown in degrees that forwards hardware updates to a
 * TextFileService. The base receives -180 and 180, and the default is 0. Snapshots store it as an
 * offset, and it links to master/slave grouping. Unlike its sibling classes, it passes true in the
 * second-to-last knob flag.
 */
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
	internal class ClientEventArgs : RealGenericFunction
	{
		protected override void UpdateHardware()
		{
			previousRestore.DeployPackage();
		}

		public ClientEventArgs(string valueReference, AssignerRegularity dataValidator, int urlAdd, int seed, TextFileService position)
			: base(DefaultValue, -180, 180, double.NaN, double.NaN)
		{
			previousRestore = position;
			// LinkToMasterSlaveGenericGrouping takes only this instance, while the offset-relative
			// grouping used elsewhere also takes a second argument, here null.
			SetFunctions(new KnobGenericAssignerFunction(valueReference, dataValidator, urlAdd, seed, DisplayAs.Degrees, NotShownLegend, this, false, ScaleType.Linear, double.NaN, double.NaN, 1, DisplayUnits.Metric, KnobGenericAssignerFunction.LinkBehaviour.Disabled, true, false), new OffsetRealSnapshotStorageGenericStorage(this, position.AutoSection), new LinkToMasterSlaveGenericGrouping(this));
		}
		readonly TextFileService previousRestore;

		static readonly string[] NotShownLegend = { "Rot", "Rotation", "Mic Rotation" };
		static readonly RealValueEventArgs DefaultValue = new RealValueEventArgs(0);
	}
}
