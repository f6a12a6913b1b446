/*
 * Holds a panel name label and eight bus master view models in a plain list, binding them under a
 * prefix supplied at construction. LoadInScope extends the caller's scope by that prefix, binds
 * the label as PanelName, then passes the one child scope to each master after setting its index.
 * The scope is disposed when the using block ends.
 */
namespace PRIRORA.ChannelView.ViewModels.Live.DetailsWindow.Buses
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using UIFramework;
  using UtilsLib;
  using UIFramework.Assigner;

  public class MasterNumPanelViewModel : ViewModel, ILoadsInAssignerScope
  {
    public const int MasterCount = 8;

    private readonly string namePrefix;

    private List<MasterButtonControlViewModel> masters;

    private LabelDisplayViewModel panelName;

    public MasterNumPanelViewModel(string namePrefix)
    {
      this.namePrefix = namePrefix;
      AddChildren(PanelName = new LabelDisplayViewModel());
      AddChildren(MastersViewModelList =
        Enumerable.Range(1, MasterCount).Select(index => new MasterButtonControlViewModel()).ToList());
    }

    public List<MasterButtonControlViewModel> MastersViewModelList { get => masters; private set => masters = value; }

    public LabelDisplayViewModel PanelName { get => panelName; private set => panelName = value; }

    public void LoadInScope(AssignerScope assignerScope)
    {
      using (var childScope = assignerScope.Extend(namePrefix))
      {
        childScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string> { { PanelName, "PanelName" } });

        var masterIndex = 1;
        foreach (var master in MastersViewModelList)
        {
          // Set before each call because all masters share this scope; with 8 masters the indices
          // run 1 to 8.
          childScope.Index = masterIndex;
          master.LoadInScope(childScope);
          masterIndex++;
        }
      }
    }
  }
}
