/*
 * A single-port effects-loop variant of the MADI port view model. It fixes its port number to 1,
 * keeps the DSP core redundancy rank, and on Load builds a parameter display control inside a
 * scope that is disposed right afterwards.
 */
#region Using Directives

using System;

using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Redundancy;
using PRIRORA.UIFramework.Assigner;

#endregion

namespace PRIRORA.ViewModel.IO
{
  public class FXLoopViewModel : MadiPortViewModel
  {
    public FXLoopViewModel(RedundancyRank dspCoreRedundancyRank = RedundancyRank.Main)
      : base(AssignerRegularity.PerEffectsLoop, 1, 0)
    {
      PortNumber = (Int16) 1;
      m_dspCoreRedundancyRank = dspCoreRedundancyRank;

      // The child is assigned and registered in one expression, so it exists before Load uses it.
      AddChildren(SelectedValueDisplayString = new ValueDisplayStringViewModel());
    }

    public override void Load()
    {
      base.Load();
      // Effectively sends the panel request for all feedback
      using (AssignerScope scope = BuildAssignerScope(""))
      {
        SelectedValueDisplayString.BuildAssignerControl(scope, "ParamDisplay");
      }
    }
  }
}
