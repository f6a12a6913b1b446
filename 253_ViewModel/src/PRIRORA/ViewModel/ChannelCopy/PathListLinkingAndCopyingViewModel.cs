using PRIRORA.NetworkTypes.Enums;
using PRIRORA.UIFramework.Assigner;
using System.Collections.Generic;

namespace PRIRORA.ViewModel.ChannelCopy
{
	/// <summary>
	/// The path list's link mode ("PathLink.Mode", the function of the "PathLink" select switches):
	/// shows the mode its function displays and requests a new one.
	/// </summary>
	public class PathListLinkingAndCopyingViewModel : ContainerViewModel, ILoadsInAssignerScope
	{
		public PathListLinkingAndCopyingViewModel()
		{
			AddChildren(LinkMode = new EnumAssignerControlViewModel<PathLinkMode>());
		}

		public EnumAssignerControlViewModel<PathLinkMode> LinkMode { get; private set; }

		public void LoadInScope(AssignerScope assignerScope)
		{
			Extensions.BuildAssignerControls(assignerScope, new Dictionary<IBuildsAssignerControl, string>
			{
				{ LinkMode, "PathLink.Mode" }
			});
		}
	}
}
