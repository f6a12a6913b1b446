/*
 * An assigner function whose name, regularity, regular and index come from the caller. It ignores
 * input and sends lists of layer metadata to displays.
 */
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.GraphicsAssignerLib {
  public class LayerMetadataFunction : AssignerFunction {
    public LayerMetadataFunction(string name, AssignerRegularity regularity, int regular, int index) : base(name,
      regularity, regular, index,
      default(DisplayAs), inputValid: InputValidity.InputValid, outputValid: OutputValidity.OutputValid) {}

    public void SendMetadata(List<LayerMetadata> metadata) {
      // The list is wrapped in LayerMetadataValueEventArgs so that displays receive it as a single
      // value event.
      SendToDisplays(new LayerMetadataValueEventArgs(metadata));
    }

    protected override void Input(ValueEventArgs e) {}
  }
}
