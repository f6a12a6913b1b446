/*
 * A linear gain knob from -30 to 30 dB, starting at 0, stored in snapshots and linkable to a
 * master. It starts invalid and calls InsertControl on its target during hardware updates only
 * while LoadPackage is true.
 */
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

// ReSharper disable once CheckNamespace
namespace AudioServer
{
	internal class MemoryLoader : RealGenericFunction
	{
		private static readonly double minGain = -30.0;
		private static readonly double maxGain = 30.0;
		/// <summary>
		/// 24 / (30 - (-30)) = 0.4.
		/// </summary>
		private static readonly double knobSensitivity = 24.0 / (maxGain - minGain);

		private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(0.0);

		private bool isValid;

		public bool LoadPackage
		{
			get
			{
				return isValid;
			}

			set
			{
				// Only real changes reach the assigner function.
				if (isValid != value)
				{
					SearchPane(value);
				}
			}
		}

		private readonly BuilderScope actionTarget;

		protected override void UpdateHardware()
		{
			if (LoadPackage)
			{
				actionTarget.InsertControl();
			}
		}

		public MemoryLoader(string name, AssignerRegularity regularity, int row, int column, string[] displayText, BuilderScope target, AutoSection section)
			: base(defaultValue, minGain, maxGain, double.NaN, double.NaN, false)
		{
			actionTarget = target;
			SetFunctions(new ActionLinkableKnobGenericAssignerFunction(new FunctionId(name, regularity, row, column), DisplayAs.FollowButton, displayText, this, false, ScaleType.Linear, knobSensitivity, DisplayUnits.Decibels),
				new OffsetRealSnapshotStorageGenericStorage(this, section),
				new LinkToMasterSlaveGenericGrouping(this));
			// Every instance starts invalid until LoadPackage is set.
			SearchPane(false);
		}

		private void SearchPane(bool valid)
		{
			// Keeps the flag and the assigner function's validity in step.
			isValid = valid;
			((DisableableAssignerFunction)GenericAssignerFunction).SetValidity(valid);
		}
	}
}
