/*
 * A boolean switch function, off by default, that StoreService uses as its bypass control; it is
 * stored in snapshots of the block's section and linked for master/slave grouping.
 */
namespace AudioServer
{
	internal class SolutionScope : PRIRORA.GenericFunctionLib.BoolGenericFunction
	{
		private static readonly PRIRORA.NetworkTypes.BoolValueEventArgs DefaultValue = PRIRORA.NetworkTypes.BoolValueEventArgs.False;

		/// <summary>
		/// Unlike the RTA functions, this constructor takes regularity before regular.
		/// </summary>
		public SolutionScope(string name,
		                       PRIRORA.NetworkTypes.AssignerRegularity regularity,
		                       int regular,
		                       int index,
		                       StoreService block) : base(DefaultValue)
		{
			SetFunctions(new PRIRORA.GenericFunctionLib.SwitchGenericAssignerFunction(name,
			                                                       regularity,
			                                                       regular,
			                                                       index,
			                                                       Legends,
			                                                       this),
			             new PRIRORA.GenericFunctionLib.SnapshotStorageGenericStorage(this, block.AutoSection),
			             new PRIRORA.GenericFunctionLib.LinkToMasterSlaveGenericGrouping(this));
		}

		private static readonly string[] Legends = new[]
		{
			"Byps",
			"Bypass"
		};
		
		/// <summary>
		/// Nothing is pushed to the DSP here; StoreService reads CurrentBoolValue when a
		/// signal-present event arrives and skips notifying associates while it is true.
		/// </summary>
		protected override void UpdateHardware()
		{
		}
	}
}
