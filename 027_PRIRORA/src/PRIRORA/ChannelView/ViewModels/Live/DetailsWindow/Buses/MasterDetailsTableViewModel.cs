/*
 * Holds a details label and thirty-six bus master view models and binds them to assigner controls
 * under a prefix supplied at construction. LoadInScope extends the caller's scope by the prefix,
 * binds the label as DetailsRange, and then lets each master bind in the shared child scope. That
 * scope lives only for the using block and is disposed after the last master loads.
 */
namespace PRIRORA.ChannelView.ViewModels.Live.DetailsWindow.Buses
{
  using System;
  using System.Collections.ObjectModel;
  using System.Linq;
  using UtilsLib;
  using UIFramework;
  using UIFramework.Assigner;

  public class MasterDetailsTableViewModel : ViewModel, ILoadsInAssignerScope
  {
    public const int MastersCount = 36;
    
    private readonly string namePrefix;
    
    private LabelDisplayViewModel detailsRange;

    private ObservableCollection<MasterButtonControlViewModel> masters;

    public MasterDetailsTableViewModel(string namePrefix)
    {
      this.namePrefix = namePrefix;
      AddChildren(DetailsRange = new LabelDisplayViewModel());
      AddChildren(MastersViewModelList =
        new ObservableCollection<MasterButtonControlViewModel>(Enumerable.Range(1, MastersCount).Select(index => new MasterButtonControlViewModel())));
    }

    public LabelDisplayViewModel DetailsRange { get => detailsRange; private set => detailsRange = value; }

    public ObservableCollection<MasterButtonControlViewModel> MastersViewModelList { get => masters; private set => masters = value; }

    public void LoadInScope(AssignerScope assignerScope)
    {
      using (var childScope = assignerScope.Extend(namePrefix))
      {
        childScope.BuildAssignerControl(DetailsRange, "DetailsRange");

        var masterIndex = 1;
        foreach (var master in MastersViewModelList)
        {
          // Every master reuses one scope object, so its Index has to be updated before each
          // LoadInScope; masters bind at indices 1 through 36 in list order.
          childScope.Index = masterIndex;
          master.LoadInScope(childScope);
          masterIndex++;
        }
      }
    }
  }
}
