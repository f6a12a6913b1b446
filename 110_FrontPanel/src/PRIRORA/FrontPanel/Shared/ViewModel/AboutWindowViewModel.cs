/*
 * Sends a press on a per-console event control when a licence export is requested. LoadInScope
 * binds that control's id to the ExportOpenSourceLicenceZip network function located here, so a
 * press from ExportLicenceTextsZip is routed to it.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.FrontPanel.Shared.ViewModel
{
	public class AboutWindowViewModel : AssignerControlViewModel, ILoadsInAssignerScope
	{
		private readonly EventAssignerControl exportLicenceZip;

		public AboutWindowViewModel()
		{
			exportLicenceZip = new EventAssignerControl("ExportLicenceZipCtrl", AssignerRegularity.PerConsole, 0, 0);
		}

		public void ExportLicenceTextsZip()
		{
			exportLicenceZip.Send(SwitchValueEventArgs.Press);
		}

		public void LoadInScope(AssignerScope assignerScope)
		{
			Assigner.TheAssigner.AssignById(exportLicenceZip.Id,
				new NetworkFunctionId("ExportOpenSourceLicenceZip", AssignerRegularity.PerConsole, 0, 0,
					AssignerFunctionLocation.Here));
		}
	}
}
