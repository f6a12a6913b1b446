using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

using static Options.Options;


namespace AudioServer.Common
{
	/// <summary> Produces a GenericFunction for the Theta Pan Mode knob and menu. </summary>
	/// <remarks>
	/// The Theta Pan Mode determines whether the <see cref="PanProcessingBlock"/> interprets the Theta knob position as a Pan Angle or as a Pan Spread.
	///
	/// Depending on your device, the GUI may present this Bank as a simple SWITCH with two choices. But sometimes the Theta Pan Mode is presented with its own menu.
	/// </remarks>
	internal class FileQueue : BoolGenericFunction
	{
		/// <summary>
		/// Two legends index the switch states: false shows the first, true the second.
		/// </summary>
		private static readonly string[] ThetaModeLegends = { "θ", "θ Pan" };

		private readonly PanSection _panSection;

		//
		// Constructor
		//

		public FileQueue(string name, AssignerRegularity regularity, int channelPosition, int displayPosition,
			PanSection panSection) : base(BoolValueEventArgs.False, false)
		{
			_panSection = panSection;
			var assignableFunction = new SwitchGenericAssignerFunction(name, regularity, channelPosition, displayPosition,
				ThetaModeLegends, this);
			GenericStorage storage;
			// Same storage split as the pan parameters, but plain snapshot storage because the
			// value is boolean.
			if (!IsControlRoomCoreFamily)
			{
				storage = new SnapshotStorageGenericStorage(this, panSection.AutoSection);
			}
			else
			{
				storage = new MementoFileStorageGenericStorage(this, regularity);
			}

			var grouping = new LinkToMasterSlaveGenericGrouping(this);

			SetFunctions(assignableFunction, storage, grouping);
		}

		//
		// Overrides
		//

		protected override void UpdateHardware()
		{
			// The mode has no value of its own in hardware; the pan section rereads it and
			// reinterprets the Theta knob.
			_panSection.UpdateThetaPanMode();
		}
	}
}
