/*
 * An assigner function that forwards name, regularity, send rate and grouping id to its base with
 * fixed settings: hidden, clamped input and output.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace USBTiles
{
  internal class ConfigOptionsBuilderType : AssignerFunction
  {
    #region Constructors
    public ConfigOptionsBuilderType(string name, AssignerRegularity assignerRegularity, int sendRate, int groupingId)
      : base(name, assignerRegularity, sendRate, groupingId, DisplayAs.HIDDEN, null, InputValidity.CLAMPED, OutputValidity.CLAMPED, DisplayUnits.ONE, LedColourType.NONE, true)
    {
    }
    #endregion
  }
}
