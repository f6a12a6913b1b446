using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.GraphicsAssignerLib {
  public class LayerCueFunction : AssignerFunction {
    public LayerCueFunction(int bayNumber) : base("LayerCue", AssignerRegularity.ASSIGNERFUNCTIONCATEGORIES, bayNumber, 0,
      DisplayAs.ASSIGNER_FUNCTION_NAMES, inputValidity: InputValidity.RANGE, outputValidity: OutputValidity.SPECIFIED_VALUES) {}
    /// <summary>
    /// Input is accepted but ignored; the function only registers the cue entry.
    /// </summary>
    protected override void Input(ValueEventArgs e) {}
  }
}
