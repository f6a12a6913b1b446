#region Using Directives

using System;

using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

using Action = System.Action;

#endregion

namespace AudioServer
{
	/// <summary>
	/// The OSC device index knob of the OSC processing block <see cref="DockingPaneDesigner"/>: an
	/// integer from 0 (no device) up, stored with the showfile; a change calls the block back instead
	/// of sending OSC itself (as its channel offset function <see cref="SolutionEditor"/>).
	/// </summary>
	internal class ProjectSerializer : IntRealGenericFunction
	{
		public ProjectSerializer(string name, AssignerRegularity regularity, int number, int index,
			string[] assignerLegends, Action deviceIndexChanged)
			: base (defaultValue, minValue, maxValue, minValue, maxValue, false)
		{
			changed = deviceIndexChanged;

			var kgaf = new KnobGenericAssignerFunction(new FunctionId(name, regularity, number, index),
				DisplayAs.DisplayAsNothing, assignerLegends, this);
			SetFunctions (kgaf, new ShowfileStorageGenericStorage (this, GenericStorageProjectItemType.PathProcessing),
				new NoGenericGrouping(this));
		}

		private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(0.0);
		private static readonly double minValue = 0.0;
		private static readonly double maxValue = Int32.MaxValue;

		protected override void UpdateHardware ()
		{
			var onChanged = changed;
			if (onChanged != null)
			{
				onChanged();
			}
		}

		readonly Action changed;
	}
}
