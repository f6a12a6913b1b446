using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.ViewModel.ChannelCopy
{
	/// <summary>
	/// This view model only sends channel copy requests; incoming display values are ignored.
	/// </summary>
	public class ChannelCopyParamsViewModel : AssignerControlViewModel
	{
		public ChannelCopyParamsViewModel() : base()	{}


		/// <summary>
		/// this method is used to trigger an event that will cause the Copy to take place
		/// </summary>
		/// <param name="autoSections">A list of the sections that are to have their properties replaced.</param>
		public void PerformChannelCopy(List<AutoSection> autoSections)
		{
			// When no assigner control is attached, nothing is sent and no error is raised.
			if (EventAssignerControl != null)
				EventAssignerControl.Send(new ChannelCopyParamsValueEventArgs(autoSections));
		}

		protected override void HandleDisplay(ValueEventArgs e)
		{
		}
	}
}
