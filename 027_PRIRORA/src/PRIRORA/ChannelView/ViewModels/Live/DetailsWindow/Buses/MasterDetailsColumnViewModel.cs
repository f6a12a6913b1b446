/*
 * Holds a details label and twelve bus master view models and binds them to assigner controls
 * under a prefix given at construction. LoadInScope extends the caller's scope by that prefix,
 * binds the label as DetailsRange, then hands the same child scope to each master in turn. The
 * extended scope is disposed when the using block ends, after every master has loaded.
 */
namespace PRIRORA.ChannelView.ViewModels.Live.DetailsWindow.Buses
{
  using System;
  using System.Collections.ObjectModel;
  using System.Linq;
  using UtilsLib;
  using UIFramework;
  using UIFramework.Assigner;

  public class MasterDetailsColumnViewModel : ViewModel, ILoadsInAssignerScope
  {
    public const int AuxCount = 12;

    private readonly string namePrefix;

    private LabelDisplayViewModel detailsRange;

    private ObservableCollection<MasterButtonControlViewModel> masters;

    public MasterDetailsColumnViewModel(string namePrefix)
    {
      this.namePrefix = namePrefix;
      AddChildren(DetailsRange = new LabelDisplayViewModel());
      AddChildren(MastersViewModelList = new ObservableCollection<MasterButtonControlViewModel>(Enumerable.Range(1, AuxCount).Select(index => new MasterButtonControlViewModel())));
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
          // The same scope object goes to every master, so Index must be set before each call; the
          // first master loads at 1, the twelfth at 12.
          childScope.Index = masterIndex;
          master.LoadInScope(childScope);
          masterIndex++;
        }
      }
    }
  }
}
