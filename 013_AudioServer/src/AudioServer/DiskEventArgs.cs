/*
 * A boolean function shown as a switch that refreshes a colour LED controller whenever its value
 * changes. The grouping mode picks the grouping object: LinkToMaster follows the master, and
 * Relative uses boolean relative master/slave grouping. Snapshot storage uses the controller's
 * AutoSection. A slave in Relative mode always starts false, whatever the default.
 */
using System;
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using static PRIRORA.DisplayUtils.StandardLegends;

namespace AudioServer
{
	internal class DiskEventArgs : BoolGenericFunction
	{
		/// <summary>
		/// The shared True and False instances are cached so that ToggleView hands back the same
		/// objects each time rather than new ones.
		/// </summary>
		private static readonly BoolValueEventArgs boolTrue = BoolValueEventArgs.True;
		private static readonly BoolValueEventArgs boolFalse = BoolValueEventArgs.False;

		public enum FunctionAttribute
		{
			LinkToMaster,
			Relative
		}

		private readonly ControlInfo _colourLedController;

		public DiskEventArgs(string uniqueId, AssignerRegularity regularity, int position,
			int instanceFlags, bool defaultValue, ControlInfo colourLedController,
			FunctionAttribute groupingMode, string[] legends = null)
			: base(ToggleView(regularity.IsSlaveRegularity()
												&& groupingMode == FunctionAttribute.Relative
				? false
				: defaultValue), false)
		{
			_colourLedController = colourLedController;
			GenericGrouping genericGrouping;

			switch (groupingMode)
			{
				case FunctionAttribute.LinkToMaster:
					genericGrouping = new LinkToMasterSlaveGenericGrouping(this);
					break;
				case FunctionAttribute.Relative:
					genericGrouping = new BoolRelativeMasterSlaveGenericGrouping(this);
					break;
				default:
					// Any value outside the two enum members stops construction here, before
					// SetFunctions is reached.
					throw new ArgumentOutOfRangeException(nameof(groupingMode));
			}

			SetFunctions(new SwitchGenericAssignerFunction(uniqueId, regularity, position, instanceFlags,
					legends ?? InLegends, this),
				new SnapshotStorageGenericStorage(this, colourLedController.AutoSection),
				genericGrouping);
		}

		private static BoolValueEventArgs ToggleView(bool value)
		{
			if (!value)
			{
				return boolFalse;
			}
			return boolTrue;
		}

		protected override void UpdateHardware()
		{
			_colourLedController.CloneStore();
		}
	}
}
