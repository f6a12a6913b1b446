/*
 * Forwards each value received by this per-console function at one channel view to an auto-event
 * control that is assigned to AssignBankToScreen for that channel view. It then asks the layer
 * manager to recompute that channel view's tile.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.GraphicsAssignerLib {
  public class AssignGuiBankToScreen : AssignerFunction {
    private readonly int channelView;
    private readonly LayerManager manager;
    private readonly AutoEventAssignerControl bankToScreenControl;

    public AssignGuiBankToScreen(int channelViewNumber, LayerManager layerManager) : base(
      "AssignGuiBankToScreen", AssignerRegularity.PerConsole, 0, channelViewNumber, DisplayAs.DisplayAsLayerPosition,
      inputValid: InputValidity.InputValid, outputValid: OutputValidity.OutputValid) {
      channelView = channelViewNumber;
      manager = layerManager;
      bankToScreenControl = new AutoEventAssignerControl("AssignGuiBankToScreenControl",
        AssignerRegularity.PerAutomatic, 0, 0);
      // The control is assigned here so that it is already linked before the first Input call
      // reaches Send.
      Assigner.TheAssigner.AssignByName(bankToScreenControl, "AssignBankToScreen", AssignerRegularity.PerConsole, 0,
        channelViewNumber, AssignerFunctionLocation.Here);
    }

    protected override void Input(ValueEventArgs e) {
      bankToScreenControl.Send(e);
      manager.TileCalledToChannelView(channelView, -1);
    }
  }
}
