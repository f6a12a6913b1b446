using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer.Common
{
  /// <summary>
  ///   AssignerFunction for Options block
  /// </summary>
  internal class OptionsCollection : GenericAssignerFunction
  {
    public OptionsCollection(string caption)
      : base(caption,
             AssignerRegularity.MomentaryPreset,
             0,
             0,
             DisplayAs.AoIntermediate,
             new[] { string.Empty },
             null,
             DisplayUnits.None)
    {
    }

    // disable setting of value -- options block has no value concept
    protected override void Input(ValueEventArgs rawVal)
    {
    }

    // we don't care what we deem to be the output value
    public override ValueEventArgs AssignerAction(ValueEventArgs currentDisplayValue,
                                                  ValueEventArgs currentUngroupedValue,
                                                  ValueEventArgs linkedRawInputVal,
                                                  out bool ignoreAction)
    {
      // Always ignored, so the null return is never applied as a value.
      ignoreAction = true;
      return null;
    }

    protected override void UpdateDisplay(ValueEventArgs currentDisplayVal,
                                          ValueEventArgs currentUngroupedVal,
                                          ValueEventArgs currentVal)
    {
    }
  }
}
