namespace AudioServer
{
	using System;
	using PRIRORA.AssignerLib;
	using PRIRORA.AudioServer.CentreSectionLib;
	using PRIRORA.DisplayUtils;
	using PRIRORA.GenericFunctionLib;
	using PRIRORA.NetworkTypes;

	/// <summary>
	/// Gain control exposed as a <see cref="RealGenericFunction"/> with a master level group lockout.
	/// </summary>
	internal class EditorTree : RealGenericFunction
	{
		/// <summary>
		/// Gain range in dB, with -85 as the nominal knob position.
		/// </summary>
		internal const double TempestDisplayNameMinimum = -10000;
		internal const double TempestDisplayNameMaximum = 10;
		internal const double TempestDisplayNameNominal = -85;

		/// <summary>
		/// One lockout is shared by every instance, so its level and active state apply to all gain
		/// controls together.
		/// </summary>
		private static readonly MasterLevelGroupLockout MasterLevelGroupLockout;

		static EditorTree()
		{
			MasterLevelGroupLockout = new MasterLevelGroupLockout();
			// Sets the master lockout level to -50 dB.
			MasterLevelGroupLockout.SetMasterLockoutLevel(-50.0);

			// Without the group lockout option there is nothing to toggle it, so it stays active.
			if (Options.Options.HasGroupLockoutOption)
			{
				// Add Master Lockout by Default if Master Lockout Option is supported.
				TempestCentreSection.EarlyAccess.DeployCommand.ExtractNetwork(MasterLevelGroupLockout);
			}
			else
			{
				// Otherwise keep the master lockout permanently active.
				MasterLevelGroupLockout.SetMasterLockoutActive(true);
			}
		}

		private static readonly string[] GainLegends = StandardLegends.GainLegends;
		private static readonly string[] EmptyLegends = { string.Empty };

		public EditorTree(String name, AssignerRegularity regularity, int column, int row, RealValueEventArgs initialValue, AutoSection autoSection)
			: base(initialValue, TempestDisplayNameMinimum, TempestDisplayNameMaximum, TempestDisplayNameNominal)
		{
			// Slave banks group by offset relative to the master; others group as a VCA
			// master/slave.
			var group = AssignerRegularityHelper.IsSlaveRegularity(regularity)
				? (GenericGrouping)new OffsetRelativeMasterSlaveGenericGrouping(this, MasterLevelGroupLockout)
				: new RealVcaMasterSlaveGenericGrouping(this, false, MasterLevelGroupLockout);

			this.SetFunctions(new KnobGenericAssignerFunction(name, regularity, column, row, DisplayAs.DisplayAsGain, GainLegends, this), new OffsetRealSnapshotStorageGenericStorage(this, autoSection), group);
		}

		/// <summary>
		/// There is no hardware to update.
		/// </summary>
		protected override void UpdateHardware()
		{
		}

		/// <summary>
		/// Updates the captions of the <see cref="EditorTree"/> based on whether this instance is being used as a VCA or not
		/// </summary>
		public void BuildPartition(bool isVca)
		{
			((AssignerFunction)this.GenericAssignerFunction).ReplaceLegends(isVca ? EmptyLegends : GainLegends, true);
		}
	}
}
