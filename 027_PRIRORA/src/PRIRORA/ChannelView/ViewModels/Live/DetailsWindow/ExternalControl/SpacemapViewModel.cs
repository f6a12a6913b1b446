/*
 * Backs the SpacemapGO external control panel: five adjustable real-valued parameters, a label for
 * each, name displays for the channel, two spacemaps and a trajectory, and play and stop switches.
 * The constructor creates all sixteen and adds them as children; the read-only properties expose
 * those same instances. LoadInScope binds every one in a single call to a control name starting
 * with Spacemap, leaving the caller's scope to decide where they bind.
 */
namespace PRIRORA.ChannelView.ViewModels.Live.DetailsWindow.ExternalControl
{
  using System.Collections.Generic;
  using UIFramework;
  using UIFramework.Assigner;

  public class SpacemapViewModel : ContainerViewModel, ILoadsInAssignerScope
  {
    /// <summary>
    /// The five parameter controls are created once in the constructor and never replaced, since
    /// every field is readonly.
    /// </summary>
    private readonly SelectableRealAssignerControlData _xPosition;

    private readonly SelectableRealAssignerControlData _yPosition;

    private readonly SelectableRealAssignerControlData _crossfade;

    private readonly SelectableRealAssignerControlData _spread;

    private readonly SelectableRealAssignerControlData _rate;

    /// <summary>
    /// Each label matches the parameter above in the same position, and the pairing is kept by the
    /// names given in LoadInScope.
    /// </summary>
    private readonly LabelDisplayViewModel _xPositionLabel;

    private readonly LabelDisplayViewModel _yPositionLabel;

    private readonly LabelDisplayViewModel _crossfadeLabel;

    private readonly LabelDisplayViewModel _spreadLabel;

    private readonly LabelDisplayViewModel _rateLabel;

    /// <summary>
    /// Name displays only, with no adjustable value; they are bound with the other labels.
    /// </summary>
    private readonly LabelDisplayViewModel _channelName;

    private readonly LabelDisplayViewModel _spacemapAName;

    private readonly LabelDisplayViewModel _spacemapBName;

    private readonly LabelDisplayViewModel _trajectoryName;

    /// <summary>
    /// LED switches, bound as SpacemapPlay and SpacemapStop.
    /// </summary>
    private readonly LedSwitchAssignerControlViewModel _play;

    private readonly LedSwitchAssignerControlViewModel _stop;

    /// <summary>
    /// The inline assignments fill the readonly fields while the same objects go into AddChildren,
    /// so each field and its child are one instance.
    /// </summary>
    public SpacemapViewModel()
    {
      AddChildren(_xPosition = new SelectableRealAssignerControlData(),
        _yPosition = new SelectableRealAssignerControlData(),
        _crossfade = new SelectableRealAssignerControlData(),
        _spread = new SelectableRealAssignerControlData(),
        _rate = new SelectableRealAssignerControlData(),
        _xPositionLabel = new LabelDisplayViewModel(),
        _yPositionLabel = new LabelDisplayViewModel(),
        _crossfadeLabel = new LabelDisplayViewModel(),
        _spreadLabel = new LabelDisplayViewModel(),
        _rateLabel = new LabelDisplayViewModel(),
        _channelName = new LabelDisplayViewModel(),
        _spacemapAName = new LabelDisplayViewModel(),
        _spacemapBName = new LabelDisplayViewModel(),
        _trajectoryName = new LabelDisplayViewModel(),
        _play = new LedSwitchAssignerControlViewModel(),
        _stop = new LedSwitchAssignerControlViewModel());
    }

    /// <summary>
    /// A fixed image name for the panel banner, not taken from the scope.
    /// </summary>
    public string SpacemapBannerImageName => "Banner SpacemapGO.png";

    /// <summary>
    /// Properties return the constructor's instances, so the view and the assigner bindings share
    /// the same objects.
    /// </summary>
    public SelectableRealAssignerControlData XPosition => _xPosition;

    public SelectableRealAssignerControlData YPosition => _yPosition;

    public SelectableRealAssignerControlData Crossfade => _crossfade;

    public SelectableRealAssignerControlData Spread => _spread;

    public SelectableRealAssignerControlData Rate => _rate;

    public LabelDisplayViewModel XPositionLabel => _xPositionLabel;

    public LabelDisplayViewModel YPositionLabel => _yPositionLabel;

    public LabelDisplayViewModel CrossfadeLabel => _crossfadeLabel;

    public LabelDisplayViewModel SpreadLabel => _spreadLabel;

    public LabelDisplayViewModel RateLabel => _rateLabel;

    public LabelDisplayViewModel ChannelName => _channelName;

    public LabelDisplayViewModel SpacemapAName => _spacemapAName;

    public LabelDisplayViewModel SpacemapBName => _spacemapBName;

    public LabelDisplayViewModel TrajectoryName => _trajectoryName;

    public LedSwitchAssignerControlViewModel Play => _play;

    public LedSwitchAssignerControlViewModel Stop => _stop;

    /// <summary>
    /// A new control must be created in the constructor, exposed through a property and added to
    /// this dictionary, or it is never bound. The key order here follows the field order above.
    /// </summary>
    public void LoadInScope(AssignerScope assignerScope)
    {
      assignerScope.BuildAssignerControls(
        new Dictionary<IBuildsAssignerControl, string> { { XPosition, "SpacemapXPosition" }, { YPosition, "SpacemapYPosition" }, { Crossfade, "SpacemapCrossfade" }, { Spread, "SpacemapSpread" }, { Rate, "SpacemapRate" }, { XPositionLabel, "SpacemapXPositionLabel" }, { YPositionLabel, "SpacemapYPositionLabel" }, { CrossfadeLabel, "SpacemapCrossfadeLabel" }, { SpreadLabel, "SpacemapSpreadLabel" }, { RateLabel, "SpacemapRateLabel" }, { ChannelName, "SpacemapChannelName" }, { SpacemapAName, "SpacemapAName" }, { SpacemapBName, "SpacemapBName" }, { TrajectoryName, "SpacemapTrajectoryName" }, { Play, "SpacemapPlay" }, { Stop, "SpacemapStop" } });
    }
  }
}
