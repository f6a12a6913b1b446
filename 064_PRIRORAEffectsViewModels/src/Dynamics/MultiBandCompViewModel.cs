namespace PRIRORA.Effects.ViewModels.Dynamics
{
  using System;
  using System.Collections.Generic;
  using System.Linq;

  using PRIRORA.NetworkTypes;
  using PRIRORA.UIFramework;
  using PRIRORA.UIFramework.Assigner;

  /// <summary>
  /// The multi band comp view model.
  /// </summary>
  public class MultiBandCompViewModel
    : ContainerViewModel, ILoadsInAssignerScope
  {
    #region Constructors and Destructors

    /// <summary>
    /// Initializes a new instance of the <see cref="MultiBandCompViewModel"/> class. 
    /// </summary>
    public MultiBandCompViewModel()
    {
      // The solo source count is fixed at four here. GetSoloSourceFunctionName derives names from
      // these positions, so changing the count changes the set of registered names.
      this.SoloSourceSwitches = Enumerable.Range(0, 4)
                        .Select(index => new LedSwitchAssignerControlViewModel())
                        .ToArray();

      foreach (var ledSwitchAssignerControlViewModel in this.SoloSourceSwitches)
      {
        // Every solo source switch shares one handler, so any LED change rescans all four switches
        // instead of using the sender.
        ledSwitchAssignerControlViewModel.BoolLedStateChanged += this.SoloSourceSwitchStateChanged;
      }

      // This runs before LoadInScope, so the switches are still at their initial state. The name
      // is usually empty here until a state change arrives.
      this.UpdateSelectedSoloSourceName();
      // Each multi switch is built from the press and hold switches created just above it in this
      // same argument list. Arguments are evaluated left to right, so those properties are already
      // assigned when the multi switch is constructed. Moving a multi switch above its members
      // would pass nulls.
      this.AddChildren(
         this.UseExternalKey = new LedSwitchAssignerControlViewModel(), 
         this.SidechainSolo = new LedSwitchAssignerControlViewModel(), 
         this.BandLowPress = new LedSwitchAssignerControlViewModel(), 
         this.BandLowHold = new LedSwitchAssignerControlViewModel(), 
         this.BandLowStatus = new LedAssignerControlViewModel(), 
         this.BandLowMultiSwitch = new MultiSwitchViewModel(
           new[] { this.BandLowPress, this.BandLowHold }),
         this.BandMidPress = new LedSwitchAssignerControlViewModel(), 
         this.BandMidHold = new LedSwitchAssignerControlViewModel(), 
         this.BandMidStatus = new LedAssignerControlViewModel(), 
         this.BandMidMultiSwitch = new MultiSwitchViewModel(
           new[] { this.BandMidPress, this.BandMidHold }), 
         this.BandHighPress = new LedSwitchAssignerControlViewModel(), 
         this.BandHighHold = new LedSwitchAssignerControlViewModel(), 
         this.BandHighStatus = new LedAssignerControlViewModel(), 
         this.BandHighMultiSwitch = new MultiSwitchViewModel(
           new[] { this.BandHighPress, this.BandHighHold }), 
         this.LowFreq = new SelectableRealAssignerControlData(), 
         this.HighFreq = new SelectableRealAssignerControlData(), 
         this.Threshold = new SelectableRealAssignerControlData(), 
         this.Ratio = new SelectableRealAssignerControlData(), 
         this.Attack = new SelectableRealAssignerControlData(), 
         this.Release = new SelectableRealAssignerControlData(), 
         this.Knee = new SelectableRealAssignerControlData(), 
         this.MaxGR = new SelectableRealAssignerControlData(), 
         this.MakeUpGain = new SelectableRealAssignerControlData(), 
         this.CompressionMeterLow = new MeterViewModel(), 
         this.CompressionMeterMid = new MeterViewModel(), 
         this.CompressionMeterHigh = new MeterViewModel(), 
         this.SoloSourceMultiSwitch = new MultiSwitchViewModel(this.SoloSourceSwitches));
    }

    #endregion

    #region Public Properties

    /// <summary>
    /// This identifies the rack type for this view model. It is fixed and does not depend on any
    /// control state.
    /// </summary>
    public EffectsRackType EffectType
    {
      get
      {
        return EffectsRackType.MultiBandComp;
      }
    }

    /// <summary>
    ///   Gets or sets the use external key.
    /// </summary>
    public LedSwitchAssignerControlViewModel UseExternalKey { get; private set; }

    /// <summary>
    /// Gets or sets the sidechain solo.
    /// </summary>
    public LedSwitchAssignerControlViewModel SidechainSolo { get; private set; }

    /// <summary>
    /// Gets or sets the band low press.
    /// </summary>
    public LedSwitchAssignerControlViewModel BandLowPress { get; private set; }

    /// <summary>
    /// Gets or sets the band low hold.
    /// </summary>
    public LedSwitchAssignerControlViewModel BandLowHold { get; private set; }

    /// <summary>
    /// Gets or sets the band low status.
    /// </summary>
    public LedAssignerControlViewModel BandLowStatus { get; private set; }

    /// <summary>
    /// Gets or sets the band low multi switch.
    /// </summary>
    public MultiSwitchViewModel BandLowMultiSwitch { get; private set; }

    /// <summary>
    /// Gets or sets the band mid press.
    /// </summary>
    public LedSwitchAssignerControlViewModel BandMidPress { get; private set; }

    /// <summary>
    /// Gets or sets the band mid hold.
    /// </summary>
    public LedSwitchAssignerControlViewModel BandMidHold { get; private set; }

    /// <summary>
    /// Gets or sets the band mid status.
    /// </summary>
    public LedAssignerControlViewModel BandMidStatus { get; private set; }

    /// <summary>
    /// Gets or sets the band mid multi switch.
    /// </summary>
    public MultiSwitchViewModel BandMidMultiSwitch { get; private set; }

    /// <summary>
    /// Gets or sets the band high press.
    /// </summary>
    public LedSwitchAssignerControlViewModel BandHighPress { get; private set; }

    /// <summary>
    /// Gets or sets the band high hold.
    /// </summary>
    public LedSwitchAssignerControlViewModel BandHighHold { get; private set; }

    /// <summary>
    /// Gets or sets the band high status.
    /// </summary>
    public LedAssignerControlViewModel BandHighStatus { get; private set; }

    /// <summary>
    /// Gets or sets the band high multi switch.
    /// </summary>
    public MultiSwitchViewModel BandHighMultiSwitch { get; private set; }

    /// <summary>
    /// Gets or sets the low freq.
    /// </summary>
    public SelectableRealAssignerControlData LowFreq { get; private set; }

    /// <summary>
    /// Gets or sets the high freq.
    /// </summary>
    public SelectableRealAssignerControlData HighFreq { get; private set; }

    /// <summary>
    /// Gets or sets the threshold.
    /// </summary>
    public SelectableRealAssignerControlData Threshold { get; private set; }

    /// <summary>
    ///   Gets or sets the ratio.
    /// </summary>
    public SelectableRealAssignerControlData Ratio { get; private set; }

    /// <summary>
    ///   Gets or sets the attack.
    /// </summary>
    public SelectableRealAssignerControlData Attack { get; private set; }

    /// <summary>
    ///   Gets or sets the release.
    /// </summary>
    public SelectableRealAssignerControlData Release { get; private set; }

    /// <summary>
    ///   Gets or sets the knee.
    /// </summary>
    public SelectableRealAssignerControlData Knee { get; private set; }

    /// <summary>
    ///   Gets or sets the max.
    /// </summary>
    public SelectableRealAssignerControlData MaxGR { get; private set; }

    /// <summary>
    ///   Gets or sets the make up gain.
    /// </summary>
    public SelectableRealAssignerControlData MakeUpGain { get; private set; }

    /// <summary>
    /// Gets or sets the compression meter low.
    /// </summary>
    public MeterViewModel CompressionMeterLow { get; private set; }

    /// <summary>
    /// Gets or sets the compression meter mid.
    /// </summary>
    public MeterViewModel CompressionMeterMid { get; private set; }

    /// <summary>
    /// Gets or sets the compression meter high.
    /// </summary>
    public MeterViewModel CompressionMeterHigh { get; private set; }

    /// <summary>
    /// Gets or sets the solo source multi switch.
    /// </summary>
    public MultiSwitchViewModel SoloSourceMultiSwitch { get; private set; }

    /// <summary>
    /// Gets or sets the solo source switches.
    /// </summary>
    public LedSwitchAssignerControlViewModel[] SoloSourceSwitches { get; private set; }

    private string selectedSoloSourceName;

    /// <summary>
    /// Gets or sets the selected solo source name.
    /// </summary>
    public string SelectedSoloSourceName
    {
      get
      {
        return this.selectedSoloSourceName;
      }

      set
      {
        this.selectedSoloSourceName = value;
        // The change is raised on every set, even when the value is unchanged, so each solo switch
        // state change notifies bindings.
        this.OnPropertyChanged("SelectedSoloSourceName");
      }
    }

    #endregion

    #region Methods

    /// <summary>
    /// Updates the selected solo source name from the switch that is on.
    /// </summary>
    private void UpdateSelectedSoloSourceName()
    {
      // The first switch whose LED is on wins. If the multi switch ever leaves several on, the
      // lowest index decides the name shown.
      foreach (var ledSwitchAssignerControlViewModel in this.SoloSourceSwitches)
      {
        if (ledSwitchAssignerControlViewModel.BoolLedState)
        {
          this.SelectedSoloSourceName = ledSwitchAssignerControlViewModel.LongFunctionLegend;
          return;
        }
      }

      // With no switch on, the name falls back to an empty string rather than null, so bindings
      // always get a string.
      this.SelectedSoloSourceName = string.Empty;
    }

    /// <summary>
    /// The solo source switch state changed.
    /// </summary>
    /// <param name="sender">
    /// The sender.
    /// </param>
    /// <param name="e">
    /// The event args.
    /// </param>
    private void SoloSourceSwitchStateChanged(object sender, EventArgs e)
    {
      this.UpdateSelectedSoloSourceName();
    }

    /// <summary>
    /// The load in scope.
    ///   Builds the AssignerControlViewModel should be created and added to the assignerScope.
    /// </summary>
    /// <param name="assignerScope">
    /// The assigner scope.
    /// </param>
    public void LoadInScope(AssignerScope assignerScope)
    {
      // The name strings are the keys the assigner scope matches controls by, so renaming one
      // unbinds that control. The multi switches are not registered here, only the press, hold and
      // status controls they group. Any new control needs both an entry here and an AddChildren
      // entry in the constructor.
      assignerScope.BuildAssignerControls(
        new Dictionary<IBuildsAssignerControl, string>
          {
             { this.UseExternalKey, "UseExternalKey" }, 
            { this.SidechainSolo, "ScSolo" }, 
            { this.BandLowPress, "LowButton.PressButton" }, 
            { this.BandLowHold, "LowButton.PressHoldButton" }, 
            { this.BandLowStatus, "LowButton.StatusLed" }, 
            { this.BandMidPress, "MidButton.PressButton" }, 
            { this.BandMidHold, "MidButton.PressHoldButton" }, 
            { this.BandMidStatus, "MidButton.StatusLed" }, 
            { this.BandHighPress, "HighButton.PressButton" }, 
            { this.BandHighHold, "HighButton.PressHoldButton" }, 
            { this.BandHighStatus, "HighButton.StatusLed" }, 
             { this.LowFreq, "LowFreq" }, 
            { this.HighFreq, "HighFreq" }, 
            { this.Threshold, "Threshold" }, 
            { this.Ratio, "Ratio" }, 
            { this.Attack, "Attack" }, 
            { this.Release, "Release" }, 
            { this.Knee, "Knee" }, 
            { this.MaxGR, "MaxGR" }, 
            { this.MakeUpGain, "MakeUp" }, 
            { this.CompressionMeterLow, "CompMeterLow" }, 
            { this.CompressionMeterMid, "CompMeterMid" }, 
            { this.CompressionMeterHigh, "CompMeterHigh" } 
          });

      // The solo source switches are registered in a second call because their names come from
      // their array position, not from fixed literals. ToDictionary throws if the same switch
      // appears twice in the array, but the constructor always creates four distinct instances.
      assignerScope.BuildAssignerControls(
        this.SoloSourceSwitches.ToDictionary(switchViewModel => (IBuildsAssignerControl)switchViewModel, this.GetSoloSourceFunctionName));
    }

    /// <summary>
    /// The get solo source function name.
    /// </summary>
    /// <param name="switchViewModel">
    /// The solo source switch.
    /// </param>
    /// <returns>
    /// The <see cref="string"/>.
    /// </returns>
    private string GetSoloSourceFunctionName(LedSwitchAssignerControlViewModel switchViewModel)
    {
      // Each solo source switch is named by its position in the array, so the four switches get
      // "SoloSource0" to "SoloSource3". Reordering the array changes which assigner function each
      // switch binds to. A switch that is not in the array would give IndexOf -1 and the name
      // "SoloSource-1".
      return "SoloSource" + Array.IndexOf(this.SoloSourceSwitches, switchViewModel);
    }

    #endregion
  }
}
