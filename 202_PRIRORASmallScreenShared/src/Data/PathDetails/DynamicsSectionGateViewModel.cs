/*
 * Groups a dynamics section's switches, time and filter fields, and gain meter into a container
 * and loads them under the fixed "Gate." scope prefix. Unlike the other section classes, it
 * creates its own In switch, registers it as a child, and gives that same instance to the
 * transfer-function view model. LoadInScope loads the scoped children first, then builds named
 * assigner controls, including one for the meter.
 */
using System.Collections.Generic;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Dynamics;


namespace PRIRORA.SmallScreen.Shared.Data.PathDetails
{
  public class DynamicsSectionGateViewModel : ContainerViewModel, ILoadsInAssignerScope
  {
    public DynamicsSectionGateViewModel()
    {
      // Arguments are evaluated left to right, so In must be assigned before TransferFunction's
      // initializer reads it; moving In later would pass null as InCircuitSwitch.
      AddChildren(
        In = new LedSwitchAssignerControlViewModel(),
        TransferFunction = new SsDynamicsSectionGateTransferFunctionViewModel()
                           {
                             InCircuitSwitch = In,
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
        GainMeter = new MeterViewModel(),
        ShowHold = new LedSwitchAssignerControlViewModel(),
        ShowFiltBandwidth = new LedSwitchAssignerControlViewModel()
      );
    }


    /// <summary>
    /// Serves both as a built control named "In" and as TransferFunction's in-circuit switch, so
    /// both see the same state.
    /// </summary>
    public LedSwitchAssignerControlViewModel In { get; private set; }

    public SsDynamicsSectionGateTransferFunctionViewModel TransferFunction { get; private set; }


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

    /// <summary>
    /// Goes into the same dictionary as the controls, so MeterViewModel must implement
    /// IBuildsAssignerControl.
    /// </summary>
    public MeterViewModel GainMeter { get; private set; }

    public LedSwitchAssignerControlViewModel ShowHold { get; private set; }

    public LedSwitchAssignerControlViewModel ShowFiltBandwidth { get; private set; }

    #endregion


    public void LoadInScope( AssignerScope assignerScope )
    {
      // The extended scope is disposed when the using block ends, after both loading steps.
      using ( var scope = assignerScope.Extend( "Gate." ) )
      {
        LoadAllScopedChildren( scope );

        // ShowHold and ShowFiltBandwidth are built as controls, but nothing in this class
        // subscribes to their changes or keeps current-field properties.
        scope.BuildAssignerControls( new Dictionary<IBuildsAssignerControl, string>()
                                     {
                                       {In, "In"},
                                       {Attack, "Attack"},
                                       {Hold, "Hold"},
                                       {Release, "Release"},
                                       {FiltFreq, "FiltFreq"},
                                       {FiltBandwidth, "FiltBandwidth"},
                                       {FiltTypeHp, "FiltTypeHp"},
                                       {FiltTypeLp, "FiltTypeLp"},
                                       {FiltTypeBp, "FiltTypeBp"},
                                       {UseExtKey, "UseExtKey"},
                                       {GainMeter, "GainMeter"},

                                       {ShowHold, "ShowHold"},
                                       {ShowFiltBandwidth, "ShowFiltBandwidth"},
                                     } );
      }
    }
  }
}
