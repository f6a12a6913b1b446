/*
 * A boolean function, false by default, exposed as a switch assigner labelled with the "Rev" and
 * "LR Reverse" legends, with no storage and no grouping; its hardware update asks the
 * ActivityEditor passed in to regenerate its toolbox.
 */
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
	class ConfigDesigner : BoolGenericFunction
	{
		static readonly BoolValueEventArgs defaultValue = BoolValueEventArgs.False;

		private readonly ActivityEditor editor;

		private static readonly string[] legends = new[] { "Rev", "LR Reverse" };
		public ConfigDesigner(string name, AssignerRegularity regularity,
			int channel, int subChannel, ActivityEditor target):
			base(defaultValue, false)
		{
			editor = target;
			SetFunctions(new SwitchGenericAssignerFunction(name, regularity, channel, subChannel,
				legends, (GenericFunction)this), new NoGenericStorage(this), new NoGenericGrouping(this));
		}


		protected override void UpdateHardware()
		{
			editor.GenerateToolbox();
		}
	}
}
