/*
 * Assigner function that shows project manager status, built with fixed display, validity, unit
 * and colour settings and marked non-exclusive.
 */
using System.Windows.Forms;

using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace Project
{
  /// <summary>
  /// Modelless status dialog, updated by Assigner valueEvent().
  /// </summary>
  public class PartitionResolverServerLayout :AssignerFunction
  {
    #region Ctor

    public PartitionResolverServerLayout(string _name, AssignerRegularity _priority, int eventMask, int dynamicLocation, ValueEventArgs progressUpdater)
      : base(_name, _priority, eventMask, dynamicLocation, DisplayAs.ProjManagerStatus, progressUpdater, InputValidity.OneOrTwo, OutputValidity.OneOrTwo, DisplayUnits.None, LedColourType.Neutral, true)  // UI displayer, cannot be exlusive
    {
    }

    #endregion

    #region Overrides

    /// <summary>
    /// The body is empty, so values delivered to this function cause no work in this class.
    /// </summary>
    protected override void Input(ValueEventArgs valEvArg)
    {

    }
  }
    #endregion
}
