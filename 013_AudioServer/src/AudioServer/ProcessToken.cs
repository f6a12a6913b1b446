/*
 * Exposes the IR display mode as an enum knob with snapshot storage and grouping. Each hardware
 * update calls analyser.AddQueue.
 */
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
	internal class ProcessToken : EnumGenericFunction<TfAnalyserIrDisplayMode>
	{
		public ProcessToken(string name, AssignerRegularity regularity, int channel, int slot,
			ResourceDictionary analyser) : base(optionsToken)
		{
			this.analyser = analyser;

			SetFunctions(new EnumGenericAssignerFunction<TfAnalyserIrDisplayMode>(name, regularity,
				channel, slot, legends, this, DisplayAs.DisplayAsEnum),
				new SnapshotStorageGenericStorage(this, this.analyser.AutoSection),
				new LinkToMasterSlaveGenericGrouping(this));
		}

		private static readonly string[] legends = { "Disp", "IR Disp", "IR Display" };
		/// <summary>
		/// The default is the enum's default value, and the constructor passes it to the base.
		/// </summary>
		public static readonly EnumValueEventArgs<TfAnalyserIrDisplayMode> optionsToken = EnumValueEventArgs<TfAnalyserIrDisplayMode>.GetEnumValueEventArgs(default(TfAnalyserIrDisplayMode));
		readonly ResourceDictionary analyser;

		protected override void UpdateHardware()
		{
			analyser.AddQueue();
		}
	}
}
