using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.GraphicsAssignerLib
{
/// <summary>
/// Manager for PathLock layers
/// </summary>
public class PathLockLayerManager : Singleton<PathLockLayerManager>
{
  public PathLockLayerManager()
  {
    ((TraceSource) s_trace).TraceEvent(TraceEventType.Information, 0, "PathLockLayerManager created");

    // Without the path layer lock option, lock events are never subscribed and every call falls
    // through to the plain layers.
    if (Options.Options.HasPathLayerLock)
    {
      Singleton<PathLockManager>.Instance.OnPathLockEvent += OnPathLock;
    }
  }

  /// <summary>
  /// SeverityTraceSource for the PathLockLayerManager
  /// </summary>
  public static readonly SeverityTraceSource s_trace = new SeverityTraceSource("PathLockLayerManager", SourceLevels.Warning);

  /// <summary>
  /// Keyed by the lower layer's id, so each control layer has at most one lock layer.
  /// </summary>
  private readonly Dictionary<string, PathLockLayer> m_layers = new Dictionary<string, PathLockLayer>();

  /// <summary>
  /// Callback for received pathlocks
  /// </summary>
  /// <param name="stripRegular">Strip regular</param>
  /// <param name="locked">Lock state</param>
  private void OnPathLock(int stripRegular, bool locked)
  {
    // A lock on any strip refreshes every lock layer on that strip's bay.
    var bayRegular = PathLockManager.GetBayRegularFromStripRegular(stripRegular);
    ((TraceSource) s_trace).TraceEvent(TraceEventType.Information, 0, "Lock event. Strip {0} was locked {1} on bay {2}", stripRegular, locked, bayRegular);

    foreach (var layer in m_layers.Values)
    {
      if (layer.BayRegular == bayRegular)
      {
        layer.LayerChanged();
      }
    }
  }

  /// <summary>
  /// Updates (or alternatively creates a new) layer for a pathlocked control
  /// </summary>
  /// <param name="layerId">Layer id, same as you would give to the layer manager for the previous layer</param>
  /// <param name="bayRegular">Bay this control belongs to</param>
  public void AddOrUpdatePathLockLayerForBay(string layerId, int bayRegular)
  {
    if (!Options.Options.HasPathLayerLock)
    {
      return;
    }

    // The lower layer is fetched again on every call, so an update also picks up a replaced layer
    // registered under the same id.
    var lowerLayer = Singleton<LayerManager>.Instance.GetLayer(layerId);
    PathLockLayer layer;

    // Calling again with the same id rebinds the existing layer rather than adding a second one.
    if (m_layers.TryGetValue(layerId, out layer))
    {
      layer.UpdateLayer(lowerLayer, bayRegular);
      ((TraceSource) s_trace).TraceEvent(TraceEventType.Information, 0, "Updated a pathlock layer {0} {1}", layerId, bayRegular);
    }
    else
    {
      layer = new PathLockLayer(lowerLayer, bayRegular);
      m_layers[layerId] = layer;
      ((TraceSource) s_trace).TraceEvent(TraceEventType.Information, 0, "Creating a pathlock layer {0} {1}", layerId, bayRegular);
    }
  }

  /// <summary>
  /// Returns a layer that locks inputs to paths on a specific bay
  /// </summary>
  /// <param name="layerId">Same as the key for the previous layer</param>
  /// <returns>Specific layer that is locked to a certain bay</returns>
  public IAssignerLayer GetPathLockedLayer(string layerId)
  {
    // If no lock layer was registered, or the option is off, the unlocked layer is returned, so
    // callers always get a layer if LayerManager has one.
    if (Options.Options.HasPathLayerLock)
    {
      PathLockLayer layer;

      if (m_layers.TryGetValue(layerId, out layer))
      {
        ((TraceSource) s_trace).TraceEvent(TraceEventType.Information, 0, "Found locked layer for {0}", layerId);

        return layer;
      }

      ((TraceSource) s_trace).TraceEvent(TraceEventType.Information, 0, "Unable to find locked layer for {0}", layerId);
    }

    return Singleton<LayerManager> .Instance.GetLayer(layerId);
  }
}
}
