/*
 * Binds a bus master's Select, InOut, Name and Label to the controls SelectButton, InOutButton,
 * Name and FormatName in the scope the caller supplies.
 */
using System.Collections.Generic;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.ViewModel.Channel;

namespace PRIRORA.ChannelView.ViewModels.Live.DetailsWindow.Buses
{
  public class MasterButtonControlViewModel : BusDetailsViewModel, ILoadsInAssignerScope
  {
    public MasterButtonControlViewModel()
    {
    }

    public void LoadInScope(AssignerScope assignerScope)
    {
      assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string> { { Select, "SelectButton" }, { InOut, "InOutButton" }, { Name, "Name" }, { Label, "FormatName" } });
    }
  }
}
