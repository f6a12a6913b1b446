/*
 * Builds the top-level overview view model: 41 numbered bank view models plus one enum control for
 * a path link mode, all added as children. Load registers the link-mode control under a bank-group
 * assigner scope. MakeInitialAssignments pairs the bay and surface control groups with their
 * function groups. Changes to the link mode add or remove a "PathLink" assignment through the
 * shared bank select-switch manager.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using PRIRORA.AssignerGroups;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Enums;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;
using PRIRORA.GraphicsAssignerLib.SelectSwitchManager;

namespace OverviewScreen {
  public class DeploymentInvokerDirectoryManager : ContainerViewModel, IMakesInitialAssignments {
    ReadOnlyObservableCollection< TextFileContextDirectoryManager > banks;

    public DeploymentInvokerDirectoryManager()
    {
      // CreateBanks must run before the subscription below, because it is what creates
      // OverviewScreenControlsLinkMode; subscribing first would dereference a null control.
      CreateBanks();

      OverviewScreenControlsLinkMode.ValueChanged += (
          OnLinkModeChanged
        );
    }

    public ReadOnlyObservableCollection<TextFileContextDirectoryManager> Banks
    {
      get => banks;
      private set => banks = value;
    }
    private EnumAssignerControlViewModel< PathLinkMode > linkMode;
    public EnumAssignerControlViewModel< PathLinkMode > OverviewScreenControlsLinkMode
    {
      get => linkMode;
      private set => linkMode = value;
    }


    /// <summary>
    /// Tracks whether PathLink is currently assigned, so that repeated non-Off values assign it
    /// only once; it is reset whenever the mode goes Off.
    /// </summary>
    bool linkAssigned;

    private void CreateBanks()
    {
      // Range(1, 41) yields bank numbers 1 through 41, so the first bank is numbered 1, not 0.
      AddChildren(Banks = Enumerable.Range(1, 41).Select(b=>new TextFileContextDirectoryManager(b) ).BuildReadOnlyObservableCollection());

      AddChildren(OverviewScreenControlsLinkMode = new EnumAssignerControlViewModel<PathLinkMode>());

    }

    public override void Load()
    {
      base.Load();

      // The link-mode control is registered under the fixed bank group 2, independent of any bank
      // number.
      using (var scope = new AssignerScope {
        Regularity = AssignerRegularity.BankGroup,
        Regular = 2,
      }) {
        scope.BuildAssignerControls(
          new Dictionary<IBuildsAssignerControl, string>
          {
            {
              OverviewScreenControlsLinkMode,
              $"OverviewScreenControls.LinkMode"
            },
          });
      }
    }

    public void MakeInitialAssignments()
    {
      var OverviewBaysControlGroup = new ControlGroupId(                           $"OverviewBay", AssignerRegularity.BankGroup, 2, 0);
      var OverviewBaysFunctionGroup = new FunctionGroupId(                         $"OverviewBayFunctions", AssignerRegularity.Bay, 0, 0);

      Singleton<GroupManager>.Instance.Assign(OverviewBaysControlGroup, OverviewBaysFunctionGroup);

      var OverviewSurfacesFunctionGroup = new FunctionGroupId(          $"OverviewSurfaceFunctions", AssignerRegularity.Global, 0, 1);
      var OverviewSurfacesControlGroup = new ControlGroupId(            $"OverviewSurface", AssignerRegularity.Global, 0, 1);

      Singleton<GroupManager>.Instance.Assign(OverviewSurfacesControlGroup, OverviewSurfacesFunctionGroup);
    }

    private void OnLinkModeChanged(object sender, System.EventArgs e)
    {
      // Off always deassigns, even if nothing was assigned, and clears the flag so that the next
      // non-Off value assigns again.
      if (this.OverviewScreenControlsLinkMode.Value == PathLinkMode.Off) {
        OverviewBankSelectSwitchManager.Instance
          .DeAssign("PathLink", 0);

        linkAssigned = false;
        return;
      }

      if (!linkAssigned) {
        OverviewBankSelectSwitchManager.Instance
          .Assign("PathLink", 0, false,
            SelectSwitchManager.SelectSwitchMode.FullAssignerControl);
        linkAssigned = true;
      }
    }
  }
}
