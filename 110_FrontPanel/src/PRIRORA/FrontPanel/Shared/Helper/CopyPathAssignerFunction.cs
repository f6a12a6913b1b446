/*
 * Defines an assigner function named "CopyPath" at index 0 with no regularity set on the given
 * screen. It is shown as a regularity-and-regular value and starts from an empty value of that
 * kind.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.FrontPanel.Shared.Helper
{
  public class CopyPathAssignerFunction : AssignerFunction
  {
    public CopyPathAssignerFunction(int screenNumber)
      : base("CopyPath",
             AssignerRegularity.NotSet,
             0,
             screenNumber,
             DisplayAs.DisplayAsRegularityAndRegular,
             new RegularityRegularValueEventArgs(),
             InputValidity.InputValid,
             OutputValidity.OutputValid,
             DisplayUnits.DisplayUnitsUnknown,
             LedColourType.NotSet)
    {
    }

    /// <summary>
    /// Left empty, so input sent to this function changes nothing here.
    /// </summary>
    protected override void Input(ValueEventArgs e)
    {
    }
  }
}
