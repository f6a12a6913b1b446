/*
 * Output-only assigner function that shows on a red LED whether a redundant MADI port pair has
 * redundancy active. Its instance id is the pair index plus one. The constructor subscribes to
 * StatusChanged and sends the current state at once, and every later change sends On or Off again.
 */
namespace BulkIO.GenericControl
{
	using System;

	using PRIRORA.BulkIO;
	using PRIRORA.NetworkTypes;

	using PRIRORA.SolraLor.GenericControl;

	internal sealed class PageSite : OutputOnlyAssignerFunction
	{
		private readonly RedundantMadiPortPairDriver portPair;

		public PageSite(AssignerRegularity regularity, int qualifier, RedundantMadiPortPairDriver portPair, string namePrefix = "") : 
			base(namePrefix + "CardRedundantPairStatus", regularity, qualifier, portPair.Index + 1, 
			DisplayAs.RedLed, LedValueEventArgs.Off)
		{
			this.portPair = portPair;
			this.portPair.StatusChanged += this.OnPortPairStatusChanged;
			this.UpdateDisplays();
		}

		private void OnPortPairStatusChanged(object sender, EventArgs e)
		{
			this.UpdateDisplays();
		}

		private void UpdateDisplays()
		{
			this.SendToDisplays(this.portPair.RedundancyIsActive ? LedValueEventArgs.On : LedValueEventArgs.Off);
		}
	}
}
