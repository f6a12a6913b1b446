/*
 * Exposes an on/off switch that starts off, is saved in the ClientSet's AutoSection snapshots and
 * follows master/slave grouping; each hardware update is forwarded to ClientSet.ResolveTeltanex.
 */
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using DisplayUtils = PRIRORA.DisplayUtils;

namespace AudioServer
{
	class ActivatorSite : BoolGenericFunction
	{
		private readonly ClientSet clientSet;
		
		public ActivatorSite(string session, AssignerRegularity functionLockout, int group, int id,
			ClientSet clientSet) : base(outputLength, false)
		{
			this.clientSet = clientSet;

			SetFunctions(
				new SwitchGenericAssignerFunction(session, functionLockout, group, id, DisplayUtils.StandardLegends.DynFiltersInLegends, this),
				new SnapshotStorageGenericStorage(this, clientSet.AutoSection),
				new BoolRelativeMasterSlaveGenericGrouping(this));
		}

		/// <summary>
		/// Static, so it is already set when the constructor hands it to base.
		/// </summary>
		static readonly BoolValueEventArgs outputLength = BoolValueEventArgs.False;

		protected override void UpdateHardware()
		{
			clientSet.ResolveTeltanex();
		}
	}
}
