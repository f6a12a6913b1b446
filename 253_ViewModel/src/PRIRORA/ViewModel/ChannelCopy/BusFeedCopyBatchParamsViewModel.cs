using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using System.Collections.Generic;
using PRIRORA.AssignerLib;

namespace PRIRORA.ViewModel.ChannelCopy
{
	/// <summary>
	/// This view model only sends bus feed copy requests and shows nothing, so incoming values are
	/// ignored.
	/// </summary>
	public class BusFeedCopyBatchParamsViewModel : AssignerControlViewModel
	{
		public BusFeedCopyBatchParamsViewModel() : base() {}

		/// <summary>
		/// this method is used to trigger an event that will cause the Copy to take place
		/// </summary>
		/// <param name="assignerRegularities">A list of the regularities that are to be copied.</param>
		public void PerformBusFeedCopy(List<AssignerRegularity> assignerRegularities)
		{
			// Before this view model is bound to an assigner control, the request is dropped
			// without error.
			if (EventAssignerControl != null)
				EventAssignerControl.Send(new BusFeedCopyBatchParamsValueEventArgs(assignerRegularities));
		}

		protected override void HandleDisplay(ValueEventArgs e)
		{
		}
	}
}
