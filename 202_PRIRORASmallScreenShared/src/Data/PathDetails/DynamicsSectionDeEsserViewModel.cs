/*
 * Groups a dynamics section's filter fields and switches into a container and loads them under the
 * fixed "DeEsser." scope prefix. It follows the same construction and loading order as the other
 * section view models, but it has no time fields and no current-selection logic. Nothing in this
 * class reacts to ShowFiltBandwidth.
 */
using System.Collections.Generic;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Dynamics;


namespace PRIRORA.SmallScreen.Shared.Data.PathDetails
{
  public class DynamicsSectionDeEsserViewModel : ContainerViewModel, ILoadsInAssignerScope
  {
    /// <summary>
    /// The in-circuit switch is only passed to TransferFunction; this class neither registers nor
    /// builds it.
    /// </summary>
    public DynamicsSectionDeEsserViewModel( LedSwitchAssignerControlViewModel inCircuitSwitch )
    {
      // The assignments inside the call set each property and register it as a child together.
      AddChildren(
        TransferFunction = new SsDynamicsSectionDeEsserTransferFunctionViewModel()
                           {
                             InCircuitSwitch = inCircuitSwitch,
                           },
        FiltFreq = new RealAndLabelViewModel(),
        FiltBandwidth = new RealAndLabelViewModel(),
        FiltTypeHp = new LedSwitchAssignerControlViewModel(),
        FiltTypeBp = new LedSwitchAssignerControlViewModel(),
        SplitMode = new LedSwitchAssignerControlViewModel(),
        ShowFiltBandwidth = new LedSwitchAssignerControlViewModel()
      );
    }


    public SsDynamicsSectionDeEsserTransferFunctionViewModel TransferFunction { get; private set; }


    #region Filter Fields

    public RealAndLabelViewModel FiltFreq { get; private set; }

    public RealAndLabelViewModel FiltBandwidth { get; private set; }

    public LedSwitchAssignerControlViewModel FiltTypeHp { get; private set; }

    public LedSwitchAssignerControlViewModel FiltTypeBp { get; private set; }

    public LedSwitchAssignerControlViewModel SplitMode { get; private set; }

    public LedSwitchAssignerControlViewModel ShowFiltBandwidth { get; private set; }

    #endregion


    public void LoadInScope( AssignerScope assignerScope )
    {
      // The prefix is fixed here, whereas the compressor-section class takes its prefix from its
      // constructor.
      using ( var scope = assignerScope.Extend( "DeEsser." ) )
      {
        LoadAllScopedChildren( scope );

        // Control names resolve inside the "DeEsser." scope. TransferFunction has no entry, so no
        // control is built for it here.
        scope.BuildAssignerControls( new Dictionary<IBuildsAssignerControl, string>()
                                     {
                                       {FiltFreq, "FiltFreq"},
                                       {FiltBandwidth, "FiltBandwidth"},
                                       {FiltTypeHp, "FiltTypeHp"},
                                       {FiltTypeBp, "FiltTypeBp"},
                                       {SplitMode, "SplitMode"},
                                       {ShowFiltBandwidth, "ShowFiltBandwidth"},
                                     } );
      }
    }
  }
}
