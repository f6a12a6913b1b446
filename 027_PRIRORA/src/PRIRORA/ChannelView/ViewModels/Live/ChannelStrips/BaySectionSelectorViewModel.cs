/*
 * Turns UI requests into press events on per-console assigner controls that put a channel view or
 * configuration section into a bay. MakeInitialAssignments binds the controls to functions by id
 * and subscribes to display changes on the follow-channel control. When that control's LED turns
 * on, the handler presses the combined-bay control and then selects the channel view section; any
 * other LED status presses the individual-bay control instead.
 */
namespace PRIRORA.ChannelView.ViewModels.Live.ChannelStrips
{
  using AssignerLib;
  using UIFramework;
  using UIFramework.Assigner;
  using NetworkTypes;

  public class BaySectionSelectorViewModel : ViewModel, IMakesInitialAssignments
  {
    private readonly EventAssignerControl selectCvBay =
      new EventAssignerControl(SelectChannelViewSectionIntoBayCtrlId);

    private readonly EventAssignerControl selectConfigBay =
      new EventAssignerControl(SelectConfigSectionIntoBayCtrlId);
    
    /// <summary>
    /// Both automatic controls carry the same name and zero indices; only the function each is
    /// assigned to in MakeInitialAssignments tells them apart.
    /// </summary>
    private readonly EventAssignerControl selectCombinedBay =
      new AutoEventAssignerControl("Automatic",
        AssignerRegularity.PerAutomatic, 0, 0);

    private readonly EventAssignerControl selectIndividualBay =
      new AutoEventAssignerControl("Automatic",
        AssignerRegularity.PerAutomatic, 0, 0);
    
    private readonly EventAssignerControl checkSyncBays =
      new AutoEventAssignerControl("BaySectionSelector.FollowChannel", AssignerRegularity.PerAutomatic, 0, 0);

    /// <summary>
    /// Static fields are set before any instance is built, so the selectCvBay and selectConfigBay
    /// initializers above always see these ids.
    /// </summary>
    public static readonly ControlId SelectChannelViewSectionIntoBayCtrlId =
      new ControlId("SelectChannelViewSectionIntoBay", AssignerRegularity.PerConsole, 0, 0);

    public static readonly ControlId SelectConfigSectionIntoBayCtrlId =
      new ControlId("SelectConfigSectionIntoBay", AssignerRegularity.PerConsole, 0, 0);
    
    public void SelectChannelViewSectionIntoBay()
    {
      selectCvBay.Send(SwitchValueEventArgs.Press);
    }

    public void SelectConfigSectionIntoBay()
    {
      selectConfigBay.Send(SwitchValueEventArgs.Press);
    }

    public void MakeInitialAssignments()
    {
      Assigner.TheAssigner.AssignById(selectConfigBay,
        new FunctionId("Bay.SelectConfig",
          AssignerRegularity.PerConsole, 0, 0));
      Assigner.TheAssigner.AssignById(selectCombinedBay, new FunctionId("SelectCVBayButtons",
               AssignerRegularity.PerConsole, 0, 0));
      Assigner.TheAssigner.AssignById(selectIndividualBay, new FunctionId("SelectIndBayButtons",
        AssignerRegularity.PerConsole, 0, 0));
      // The handler is attached before the function is assigned, so it is already in place for
      // display changes once the binding exists.
      checkSyncBays.DisplayChanged += EnableDialogAndAddCommand;
      Assigner.TheAssigner.AssignById(checkSyncBays.Id,
        new FunctionId("CombinedFollowChannel", AssignerRegularity.PerConsole, 0, 0));
    }

    /// <summary>
    /// Only LED events count; any other ValueEventArgs is ignored and no press is sent.
    /// </summary>
    private void EnableDialogAndAddCommand(object sender, ValueEventArgs e)
    {
      if (e is LedValueEventArgs ledValueEventArgs)
      {
        if (ledValueEventArgs.LedStatus == LedStatus.On)
        {
          selectCombinedBay.Send(SwitchValueEventArgs.Press);
          SelectChannelViewSectionIntoBay();
        }
        else
        {
          selectIndividualBay.Send(SwitchValueEventArgs.Press);
        }
      }
    }
  }
}
