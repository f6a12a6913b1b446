/*
 * Exposes the path number map viewer's ordering for a single regularity as an assigner layer. The
 * viewer's display numbers start at 1, while layer indexes start at 0, so lookups add or subtract
 * one. Value changes in the viewer are passed on as OnLayerChanged(0, -1). Subscriptions to the
 * start-index events are accepted and then dropped.
 */
using System.Linq;
using PRIRORA.AssignerLib.FunctionViewer;
using PRIRORA.GraphicsAssignerLib.Layers;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;

namespace PRIRORA.GraphicsAssignerLib {
  public class FormattedRegularityLayer : IAssignerLayer {
    private readonly AssignerRegularity layerRegularity;
    private readonly PathNumMapViewerControl mapViewerControl;

    public FormattedRegularityLayer(AssignerRegularity regularity) {
      layerRegularity = regularity;
      mapViewerControl = PathNumMapViewer.TheViewer.GetMapViewerControl(regularity);
      mapViewerControl.ValueChanged += MapViewerValueChanged;
    }

    public event LayerChangeDelegate OnLayerChanged;

    /// <summary>
    /// The empty accessors mean that handlers are never stored, so these events never fire.
    /// </summary>
    event ResetStartIndexDelegate IAssignerLayer.OnResetStartIndex {
      add {}
      remove {}
    }

    event SetStartIndexDelegate IAssignerLayer.OnSetStartIndex {
      add {}
      remove {}
    }

    private void MapViewerValueChanged(object sender, System.EventArgs e) {
      var handler = OnLayerChanged;
      handler?.Invoke(0, -1);
    }
    
    public bool GetRegular(int index, out int regular, out AssignerRegularity regularity) {
      return GetElementAt(index, out regular, out regularity, out _);
    }

    public bool GetElementAt(int index, out int regular, out AssignerRegularity regularity, out LayerElementFlagEnum elementFlag) {
      elementFlag = LayerElementFlagEnum.None;
      regularity = layerRegularity;
      // Index 0 maps to display number 1. With no mapping, the method returns false and regular
      // gets TryGetValue's default.
      return mapViewerControl.DisplayToRegular.TryGetValue(index + 1, out regular);
    }
    public int GetNumberOfRegulars() => mapViewerControl.VisibleRegulars.Count;

    public bool GetLastRegular(out int regular, out AssignerRegularity regularity) {
      var visibleRegulars = mapViewerControl.VisibleDisplayNumbers;
      if (visibleRegulars.Count > 0)
        return GetRegular(visibleRegulars.Last() - 1, out regular, out regularity);
      regular = 0;
      regularity = layerRegularity;
      return false;  
    }

    /// <summary>
    /// Returns -1 when the regularity differs, the regular is out of range, the regular has no
    /// display number, or its position comes before index. For example, DisplayNumbers[5] == 3
    /// gives position 2, which is returned for any index up to 2.
    /// </summary>
    public int IndexOfRegular(int index, int regular, AssignerRegularity regularity) {
      if (regularity != layerRegularity)
        return -1;
      if (regular < layerRegularity.Min() || regular > layerRegularity.Max())
        return -1;
      var displayNumbers = mapViewerControl.DisplayNumbers;
      if (regular < 0 || regular >= displayNumbers.Count)
        return -1;
      var i = displayNumbers[regular];
      if (i == -1)
        return -1;
      i--;
      return i >= index ? i : -1;
    }

    public int GetNumberOfFunctionIndexes() => -1;
  }
}
