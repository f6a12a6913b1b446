/*
 * Represents one overview bank: twelve strip view models, a group-name label, a control that sends
 * the bank's screen position, and a select command that triggers that send. The bank's Visible
 * flag is recomputed from the strips' overview-bar LED states whenever any of them changes. Load
 * registers the children and controls under assigner scopes whose names are prefixed with the
 * two-digit bank number. MakeInitialAssignments registers the bank's twelve select-switch
 * functions and its strip control-to-function group pairs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using AttachedCommandBehavior;
using PRIRORA.AssignerGroups;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;
using PRIRORA.GraphicsAssignerLib.SelectSwitchManager;

namespace OverviewScreen {

  public class TextFileContextDirectoryManager : ContainerViewModel, IMakesInitialAssignments {
    bool visible;
    int bankNumber;
    ReadOnlyObservableCollection<ContextListDirectoryManager> strips;
    readonly LayerPositionAssignerControlViewModel assignGuiBankToScreen;
    readonly ICommand selectCommand;

    public TextFileContextDirectoryManager(int bankNumber)

    {
      BankNumber = bankNumber;

      AddChildren(OverviewGroupName = new LabelDisplayViewModel(),
        assignGuiBankToScreen = new LayerPositionAssignerControlViewModel());

      CreateStrips();

      selectCommand =
        new SimpleCommand {
          ExecuteDelegate = OnSelect
        };
    }

    public int BankNumber
    {
      get => bankNumber;
      set => bankNumber = value;
    }

    public ReadOnlyObservableCollection<ContextListDirectoryManager> Strips
    {
      get => strips;
      private set => strips = value;
  }

    public LabelDisplayViewModel OverviewGroupName { get; private set; }
    public LayerPositionAssignerControlViewModel AssignGuiBankToScreen => assignGuiBankToScreen;

    public bool Visible
    {
      get => visible;
      set {
        // Raising only on a real change avoids notifications each time a strip toggles without
        // altering the aggregate value.
        if (visible != value) {
          visible = value;

          OnPropertyChanged(nameof(Visible));
        }
      }
    }

    public ICommand SelectCommand => selectCommand;

    public void OrderTeltanexAndReplaceDomain()
    {
      // Each bank covers 12 strips, so the offset is the zero-based index of its first strip: bank
      // 1 sends 0 and bank 3 sends 24.
      AssignGuiBankToScreen.RequestSend("OverviewNoPadding", (BankNumber - 1) * 12);
    }

    void CreateStrips()
    {
      AddChildren(Strips = Enumerable.Range(1, 12).Select(CreateStrip).BuildReadOnlyObservableCollection());

      // Subscribing after the collection is built ties each strip's LED changes to the bank's
      // visibility aggregation.
      Strips.ForEach(SubscribeToStrip);
    }

    public void PrintReferenceAndReplaceDomain(object sender, EventArgs e)
    {
      // Starts false so that a bank whose strips all show no bar becomes hidden; any single lit
      // strip makes it visible.
      var anyStripVisible = false;

      Strips.ForEach(strip => {
        anyStripVisible |= strip.OverviewBarVisibility.BoolLedState;
      });

      Visible = anyStripVisible;
    }

    public override void Load()
    {
      base.Load();

      using (var scope = new AssignerScope {
        NamePrefix = "OverviewBank" + BankNumber.ToString("D2") + ".",
        Regularity = AssignerRegularity.BankGroup,
        Regular = BankNumber,
      }) {
        LoadAllScopedChildren(scope);
      }

      // The group-name label is registered under bank group 2 rather than this bank's number,
      // while still sharing the bank's name prefix.
      using (var scope = new AssignerScope
      {
        NamePrefix = "OverviewBank" + BankNumber.ToString("D2") + ".",
        Regularity = AssignerRegularity.BankGroup,
        Regular = 2,
      }) {
        scope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
        {
          {OverviewGroupName, "OverviewGroupName"},
        });
      }

      // The screen-assignment control uses the same global, index-1 regularity as the overview
      // surface groups.
      using (var scope = new AssignerScope
      {
        NamePrefix = "OverviewBank" + BankNumber.ToString("D2") + ".",
        Regularity = AssignerRegularity.Global,
        Regular = 0,
        Index = 1,
      }) {
        scope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
        {
          {AssignGuiBankToScreen, "AssignGuiBankToScreen"},
        });
      }
    }

    public void MakeInitialAssignments()
    {
      var GuiBankBankGroupAssigner = new OverviewBankGroupAssigner("OverviewBank" + BankNumber.ToString("D2"), "OverviewFunctions", BankNumber, false);

      List<NetworkFunctionId> bankSelectFunctions = new List<NetworkFunctionId>();
      // Builds twelve select-switch function ids with indices 1 to 12, one per strip.
      for (var i = 0; i < 12; i++) {
        bankSelectFunctions.Add(
          new NetworkFunctionId("OverviewBank" + BankNumber.ToString("D2") + ".SelectSwitch",
            AssignerRegularity.FullPairs, 1 + i, 0));
      }


      // Every bank instance calls SetBaseFuncs with identical arguments before adding itself to
      // the shared manager.
      OverviewBankSelectSwitchManager.Instance.SetBaseFuncs("StripControls", 0, true,
        SelectSwitchManager.SelectSwitchMode.ZeroBasedInvertedPerBank);

      OverviewBankSelectSwitchManager.Instance.AddBank(BankNumber, bankSelectFunctions, GuiBankBankGroupAssigner);


      // Pairs each strip's global control group with the function group of the same index, 1
      // through 12.
      for (var i = 0; i < 12; i++) {
        Singleton<GroupManager>.Instance.Assign(
          new ControlGroupId("OverviewBank" + BankNumber.ToString("D2") + ".GlobalStripControls",
            AssignerRegularity.FullPairs, 1 + i, 0),
          new FunctionGroupId("OverviewBank" + BankNumber.ToString("D2") + ".GlobalStripFunctions",
            AssignerRegularity.FullPairs, 1 + i, 0));
      }
    }

    void OnSelect(object parameter)
    {
      OrderTeltanexAndReplaceDomain();
    }

    ContextListDirectoryManager CreateStrip(int stripNumber)
    {
      return new ContextListDirectoryManager(stripNumber, BankNumber);
    }

    private void SubscribeToStrip(ContextListDirectoryManager strip)
    {
      strip.OverviewBarVisibility.BoolStateChanged +=
        (
          PrintReferenceAndReplaceDomain
        );
    }
  }
}
