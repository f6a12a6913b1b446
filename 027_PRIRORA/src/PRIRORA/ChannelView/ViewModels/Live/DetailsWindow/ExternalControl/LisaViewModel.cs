/*
 * Backs the L-ISA external control panel: desk link and linked switches, a pan section, and a flag
 * choosing which side of a stereo path feeds trim and metering. LoadInScope binds the switches and
 * pan section in the caller's scope and creates a format control at the scope's regularity,
 * regular and index. Each format display change that carries a format id sets IsStereo; clearing
 * IsStereo forces ShowRightControls off, which routes the left side back to trim and metering.
 */
namespace PRIRORA.ChannelView.ViewModels.Live.DetailsWindow.ExternalControl
{
  using System;
  using UIFramework;
  using AssignerLib;
  using UIFramework.Assigner;
  using NetworkTypes;

  public class LisaViewModel : ContainerViewModel, ILoadsInAssignerScope
  {
    private readonly LedSwitchAssignerControlViewModel lisaMaster;
    
    private readonly LedSwitchAssignerControlViewModel lock_;
    
    private readonly LisaPanControlsViewModel panControls;

    private bool isStereo;

    private bool showRightControls;

    /// <summary>
    /// Created in LoadInScope, not the constructor, because it needs the scope's regularity and
    /// indices; stays null until then.
    /// </summary>
    private EventAssignerControl format;

    public LisaViewModel()
    {
      AddChildren(lisaMaster = new LedSwitchAssignerControlViewModel(),
        lock_ = new LedSwitchAssignerControlViewModel(),
        panControls = new LisaPanControlsViewModel());
    }

    public string LisaBannerImageName => "Banner L-ISA Control.png";

    public string LisaMasterBannerImageName => "Banner L-ISA Master.png";
    public bool ShowRightControls
    {
      get { return showRightControls; }
      // Routes on every set, even when the value is unchanged, then raises the change notification
      // after the routing call.
      set
      {
        showRightControls = value;
        if (value)
        {
          PanSection.RouteRightToTrimAndMetering();
        }
        else
        {
          PanSection.RouteLeftToTrimAndMetering();
        }
        OnPropertyChanged(nameof(ShowRightControls));
      }
    }

    public LedSwitchAssignerControlViewModel DeskLink => lisaMaster;

    public LedSwitchAssignerControlViewModel Linked => lock_;

    public LisaPanControlsViewModel PanSection => panControls;

    public bool IsStereo
    {
      get { return isStereo; }
      set
      {
        isStereo = value;
        // Any non-stereo format forces the left side back; this raises the ShowRightControls
        // change before the IsStereo one.
        if (!value)
          ShowRightControls = false;

        OnPropertyChanged(nameof(IsStereo));
      }
    }

    public void LoadInScope(AssignerScope assignerScope)
    {
      assignerScope.BuildAssignerControl(DeskLink, "DeskLink");
      assignerScope.BuildAssignerControl(Linked, "LeftRightLinked");

      format = new EventAssignerControl("LisaPathFormatControl", assignerScope.Regularity, assignerScope.Regular,
        assignerScope.Index);
      format.DisplayChanged += SplitFormAndAddCommand;

      PanSection.LoadInScope(assignerScope);
    }

    /// <summary>
    /// Example: a format with 2 components sets IsStereo true; one with 1 or 6 sets it false and so
    /// hides the right controls. Other event types leave the state unchanged.
    /// </summary>
    private void SplitFormAndAddCommand(object sender, ValueEventArgs e)
    {
      if (e is FormatIdValueEventArgs formatArgs)
        IsStereo = formatArgs.FormatIdValue.NumComponents.Equals(2);
    }
  }
}
