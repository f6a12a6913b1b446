using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

using static Options.Options;


namespace AudioServer.Common
{
	/// <summary>Pan Manager for Theta Pan Angle.</summary>
	/// <remarks>
	/// The device's main GUI will "unify" Pan Angle with Pan Spread into a single screen, and present the KNOB with the label "THETA" and the menu with labels "PAN ANGLE" and "PAN SPREAD".
	///  Regardless, Pan Angle needs to be a standalone GenericFunction, including the Assigner remotely controlling it, because it is used by secondary displays.
	/// </remarks>
	internal class NetworkLayout : DatabaseService
	{
		//
		// Members
		//
		private static readonly RealValueEventArgs DefaultValue = new RealValueEventArgs(0.0);

		//
		// Constructor
		//
		public NetworkLayout(string name, AssignerRegularity regularity, int channelPosition, int displayPosition,
			PanSection panSection) : base(panSection, PanParameter.ThetaAngle, DefaultValue, -180.0d, 180.0d)
		{
			// Ctor. body.

			var assignableFunction = new KnobGenericAssignerFunction(name, regularity, channelPosition, displayPosition,
				DisplayAs.Angle, StandardLegends.ThetaPanAngleLegends, this, false, default(ScaleType), double.NaN,
				double.NaN, 1.0d, DisplayUnits.Standard, default(KnobGenericAssignerFunction.LinkBehaviour), true, false);
			// Non-core families save the angle in snapshots with an offset; the control room core
			// family keeps it in a memento file per regularity.
			GenericStorage storage;
			if (!IsControlRoomCoreFamily)
			{
				storage = new OffsetRealSnapshotStorageGenericStorage(this, panSection.AutoSection);
			}
			else
			{
				storage = new MementoFileStorageGenericStorage(this, regularity);
			}

			// Master/slave linking keeps linked channels on the same angle.
			var grouping = new LinkToMasterSlaveGenericGrouping(this);

			// Assigner, storage and grouping must all be built before being registered together.
			SetFunctions(assignableFunction, storage, grouping);
		}
	}
}
