using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

using static Options.Options;


namespace AudioServer.Common
{
	/// <summary>Pan Manager for Theta Pan Spread.</summary>
	/// <remarks>
	/// The device's main GUI will "unify" Pan Angle with Pan Spread into a single screen, and present the KNOB with the label "THETA" and the menu with labels "PAN ANGLE" and "PAN SPREAD".
	///  Regardless, Pan Spread needs to be a standalone GenericFunction, including the Assigner remotely controlling it, because it is used by secondary displays.
	/// </remarks>
	internal class AspectType : DatabaseService
	{
		private static readonly RealValueEventArgs DefaultValue = new RealValueEventArgs(0.0);

		//
		// Constructor
		//
		public AspectType(string name, AssignerRegularity regularity, int channelPosition, int displayPosition,
			PanSection panSection)
			: base(panSection, PanParameter.ThetaSpread, DefaultValue, 0.0d, 360.0d)
		{
			// Ctor. body.

			var assignableFunction = new KnobGenericAssignerFunction(name, regularity, channelPosition, displayPosition,
				DisplayAs.Spread, StandardLegends.ThetaPanSpreadLegends, this, false);

			// Spread ranges 0 to 360 degrees with default 0; storage follows the same family split
			// as the angle.
			GenericStorage storage;
			if (!IsControlRoomCoreFamily)
			{
				storage = new OffsetRealSnapshotStorageGenericStorage(this, panSection.AutoSection);
			}
			else
			{
				storage = new MementoFileStorageGenericStorage(this, regularity);
			}

			// Linked master and slave channels share the spread value.
			var grouping = new LinkToMasterSlaveGenericGrouping(this);

			SetFunctions(assignableFunction, storage, grouping);
		}
	}
}
