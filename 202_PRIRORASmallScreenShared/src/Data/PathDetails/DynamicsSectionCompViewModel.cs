/*
 * Groups the value fields and LED switches of one dynamics section into a single container, and
 * loads them under a name prefix that the caller supplies. The constructor registers every part as
 * a child and hands the shared in-circuit switch to the transfer-function view model. It keeps two
 * "current" properties that point at whichever of Hold/Release and FiltFreq/FiltBandwidth the two
 * Show switches select, and updates them on every LED change. LoadInScope extends the caller's
 * scope with the prefix, loads the scoped children, then builds assigner controls by name.
 */
using System;
using System.Collections.Generic;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Dynamics;
using PRIRORA.UtilsLib;


namespace PRIRORA.SmallScreen.Shared.Data.PathDetails
{
  public class DynamicsSectionCompViewModel : ContainerViewModel, ILoadsInAssignerScope
  {
    /// <summary>
    /// inCircuitSwitch is not added as a child or built as a control here; it only reaches
    /// TransferFunction, so its loading depends on whoever created it.
    /// </summary>
    public DynamicsSectionCompViewModel( string addedControlNamePrefix, LedSwitchAssignerControlViewModel inCircuitSwitch )
    {
      _addedControlNamePrefix = addedControlNamePrefix;

      // Each argument is an assignment expression, so every property is set and registered as a
      // child in one pass, and all of them exist before the event subscriptions below.
      AddChildren(
        TransferFunction = new SsDynamicsSectionCompTransferFunctionViewModel()
                           {
                             InCircuitSwitch = inCircuitSwitch,
                           },
        Attack = new RealAndLabelViewModel(),
        Hold = new RealAndLabelViewModel(),
        Release = new RealAndLabelViewModel(),
        FiltFreq = new RealAndLabelViewModel(),
        FiltBandwidth = new RealAndLabelViewModel(),
        FiltTypeHp = new LedSwitchAssignerControlViewModel(),
        FiltTypeLp = new LedSwitchAssignerControlViewModel(),
        FiltTypeBp = new LedSwitchAssignerControlViewModel(),
        UseExtKey = new LedSwitchAssignerControlViewModel(),
        AutoMakeUp = new LedSwitchAssignerControlViewModel(),
        ShowHold = new LedSwitchAssignerControlViewModel(),
        ShowFiltBandwidth = new LedSwitchAssignerControlViewModel()
      );

      // Subscribing before the two direct calls means the current properties follow every later
      // LED change as well as the starting state.
      ShowHold.BoolLedStateChanged += OnShowHoldChanged;
      ShowFiltBandwidth.BoolLedStateChanged += OnShowFiltBandwidthChanged;

      // Run the action to initialize CurFiltFreqBw and CurReleaseHold
      OnShowHoldChanged( this, EventArgs.Empty );
      // Without these calls CurReleaseHoldVm and CurFiltFreqBwVm would stay null until a Show
      // switch first changed.
      OnShowFiltBandwidthChanged( this, EventArgs.Empty );
    }


    public SsDynamicsSectionCompTransferFunctionViewModel TransferFunction { get; private set; }


    #region Time Fields

    public RealAndLabelViewModel Attack { get; private set; }

    public RealAndLabelViewModel Hold { get; private set; }

    public RealAndLabelViewModel Release { get; private set; }

    #endregion
    #region Filter Fields

    public RealAndLabelViewModel FiltFreq { get; private set; }

    public RealAndLabelViewModel FiltBandwidth { get; private set; }

    public LedSwitchAssignerControlViewModel FiltTypeHp { get; private set; }

    public LedSwitchAssignerControlViewModel FiltTypeLp { get; private set; }

    public LedSwitchAssignerControlViewModel FiltTypeBp { get; private set; }

    public LedSwitchAssignerControlViewModel UseExtKey { get; private set; }

    public LedSwitchAssignerControlViewModel AutoMakeUp { get; private set; }

    public LedSwitchAssignerControlViewModel ShowHold { get; private set; }

    public LedSwitchAssignerControlViewModel ShowFiltBandwidth { get; private set; }

    #endregion
    #region Current Fields

    /// <summary>
    /// Holds a reference to either Hold or Release, never a separate view model, so it is neither
    /// added as a child nor built as a control.
    /// </summary>
    public RealAndLabelViewModel CurReleaseHoldVm { get; private set; }

    public RealAndLabelViewModel CurFiltFreqBwVm { get; private set; }

    #endregion

    #region Current Property Change Actions


    /// <summary>
    /// Responds to change in the LED switch that selects whether Hold or Release is shown as the primary time value.
    /// This changes the field that displays in the UI.
    /// </summary>
    private void OnShowHoldChanged( object sender, EventArgs e )
    {
      // For example, BoolLedState true selects Hold and false selects Release; PropertyChanged is
      // raised even when the same field is chosen again.
      CurReleaseHoldVm = (ShowHold.BoolLedState ? Hold : Release);
      OnPropertyChanged( nameof(CurReleaseHoldVm) );
    }


    /// <summary>
    /// Responds to change in the LED switch that selects whether Filter Frequency or Filter Bandwidth is shown as the
    /// primary filter value.
    /// This changes the field that displays in the UI.
    /// </summary>
    private void OnShowFiltBandwidthChanged( object sender, EventArgs e )
    {
      CurFiltFreqBwVm = (ShowFiltBandwidth.BoolLedState ? FiltBandwidth : FiltFreq);
      OnPropertyChanged( nameof(CurFiltFreqBwVm) );
    }

    #endregion


    /// <summary>
    /// Children are loaded first, then the named controls are built, both inside the extended
    /// scope, which is disposed when the using block ends. TransferFunction is absent from the
    /// dictionary, so no control is built for it here.
    /// </summary>
    public void LoadInScope( AssignerScope assignerScope )
    {
      using ( var scope = assignerScope.Extend( _addedControlNamePrefix ) )
      {
        LoadAllScopedChildren( scope );

        scope.BuildAssignerControls( new Dictionary<IBuildsAssignerControl, string>()
                                     {
                                       {Attack, "Attack"},
                                       {Hold, "Hold"},
                                       {Release, "Release"},
                                       {FiltFreq, "FiltFreq"},
                                       {FiltBandwidth, "FiltBandwidth"},
                                       {FiltTypeHp, "FiltTypeHp"},
                                       {FiltTypeLp, "FiltTypeLp"},
                                       {FiltTypeBp, "FiltTypeBp"},
                                       {UseExtKey, "UseExtKey"},
                                       {AutoMakeUp, "AutoMakeUp"},

                                       {ShowHold, "ShowHold"},
                                       {ShowFiltBandwidth, "ShowFiltBandwidth"},
                                     } );
      }
    }

    /// <summary>
    /// Set once in the constructor and read only by LoadInScope to extend the scope.
    /// </summary>
    private readonly string _addedControlNamePrefix;
  }
}
