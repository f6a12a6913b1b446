/*
 * A per-bay LayerCue string function that ignores input. It only serves as an assignable endpoint.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.GraphicsAssignerLib {
  public class LayerCueFunction : AssignerFunction {
    public LayerCueFunction(int bayNumber) : base("LayerCue", AssignerRegularity.PerBay, bayNumber, 0,
      DisplayAs.DisplayAsString, inputValid: InputValidity.InputValid, outputValid: OutputValidity.OutputValid) {}
    protected override void Input(ValueEventArgs e) {}
  }
}
