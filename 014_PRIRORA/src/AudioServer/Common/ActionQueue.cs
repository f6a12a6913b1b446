/*
 * Drives the theta pan width value through the inherited panning helper, from -300 to 300 with a
 * default of 100, and tracks whether the panned source includes the rear. The constructor builds a
 * knob assigner, a storage chosen by console family and a master/slave grouping, then registers
 * all three together. Setting the rear flag on a slave makes each master ActionQueue recompute its
 * own flag as the OR of its slaves' flags.
 */
using System.Linq;

using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

using static Options.Options;


namespace AudioServer.Common
{
	/// <summary> Produces a GenericFunction for the Pan Width function. </summary>
	/// <remarks>
	/// In some iterations of the device, the Pan Width function will be more controlled with a press of the Theta Pan Mode button rather than a dedicated button or menu.
	/// </remarks>
	internal class ActionQueue : DatabaseService
	{
		//
		// Members
		//
		private const double MinimumDisplayedValue = -300.0d;

		private const double MaximumDisplayedValue = 300.0d;

		private static readonly RealValueEventArgs DefaultValue = new RealValueEventArgs(100.0);

		private static readonly string[] IncludesRearName = { "IncR", "ThetaSourceIncludesRear" };
		/// <summary>
		/// Stays null when no sourceIncludesRearName is given, so the LED update in IncreaseConfig
		/// is skipped.
		/// </summary>
		private readonly ReadonlyLedAssignerFunction _sourceIncludesRearAssignerFunction;

		public bool SourceIncludesRear { get; private set; }

		//
		// Constructor
		//

		public ActionQueue(string name, AssignerRegularity regularity, int channelPosition, int displayPosition,
			PanSection panSection, string sourceIncludesRearName = null)
			: base(panSection, PanParameter.ThetaWidth, DefaultValue, MinimumDisplayedValue, MaximumDisplayedValue)
		{
			// Ctor. body.

			var assignableFunction = new KnobGenericAssignerFunction(name, regularity, channelPosition, displayPosition,
				DisplayAs.ThetaWidth, StandardLegends.ThetaPanWidthLegends, this, false);
			GenericStorage storage;
			// Outside the control-room core family, values live in offset snapshots of the
			// section's automation; inside it, they live in memento files keyed by regularity.
			if (!IsControlRoomCoreFamily)
			{
				storage = new OffsetRealSnapshotStorageGenericStorage(this, panSection.AutoSection);
			}
			else
			{
				storage = new MementoFileStorageGenericStorage(this, regularity);
			}

			var grouping = new LinkToMasterSlaveGenericGrouping(this);

			SetFunctions(assignableFunction, storage, grouping);

			if (sourceIncludesRearName != null)
			{
				_sourceIncludesRearAssignerFunction = new ReadonlyLedAssignerFunction(sourceIncludesRearName,
					regularity, channelPosition, displayPosition,
					LedValueEventArgs.Off,
					IncludesRearName,
					default(LedColourType));
			}
		}

		//
		// Public API
		//
		public void IncreaseConfig(bool on)
		{
			SourceIncludesRear = on;
			_sourceIncludesRearAssignerFunction?.SendToDisplays(on ? LedValueEventArgs.On : LedValueEventArgs.Off);
			// Only slaves push upward, so a master's own flag always comes from its slaves.
			if (AssignerRegularityHelper.IsSlaveRegularity(GenericAssignerFunction.Regularity))
				PrintStream();
		}

		private void UpdateFromSlaves()
		{
			// Stays false when there is no master/slave grouping or no ActionQueue slave; slaves
			// holding false and true give true.
			var includesRear = false;
			if (GenericGrouping is MasterSlaveGenericGrouping grouping)
				includesRear = grouping.GetSlaveFunctions().OfType<ActionQueue>()
					.Any(gf => gf.SourceIncludesRear);
			IncreaseConfig(includesRear);
		}

		public void PrintStream()
		{
			if (GenericGrouping is MasterSlaveGenericGrouping grouping)
				foreach (var gf in grouping.GetMasterFunctions())
				{
					// Masters of other types give null and are skipped.
					var panWidthBool = gf as ActionQueue;

					panWidthBool?.UpdateFromSlaves();
				}
		}
	}
}
