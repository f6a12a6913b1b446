/*
 * Keeps one fold-down parameter set per panner downmix, built once when the singleton is
 * constructed and handed out by lookup. A downmix with no entry gets an error trace and a fresh
 * instance.
 */
namespace AudioServer
{
  using System;
  using System.Collections.Generic;
  using System.Diagnostics;

  using PRIRORA.AudioServer.Common.AudioUtils;
  using PRIRORA.NetworkTypes.Enums;
  using PRIRORA.Severity;
  using PRIRORA.UtilsLib;

  /// <summary>
  /// Holds the panner fold-down parameters for each downmix.
  /// </summary>
  internal class ConditionScope : Singleton<ConditionScope>
  {
    #region Fields

    private readonly Dictionary<PannerDownmix, XyPannerFolddownParams> folddownParams = new Dictionary<PannerDownmix, XyPannerFolddownParams>();

    private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("SystemFolddownParams");

    #endregion

    #region Constructors and Destructor

    public ConditionScope()
    {
      // The default downmix gets the panner's built-in defaults. It is added before the loop and
      // the loop skips it, because Dictionary.Add throws on a repeated key.
      this.folddownParams.Add(default(PannerDownmix), XyPanner.DefaultPannerFolddownParams);
      foreach (PannerDownmix downmix in Enum.GetValues(typeof(PannerDownmix)))
      {
        if (downmix != default(PannerDownmix))
        {
          this.folddownParams.Add(downmix, new XyPannerFolddownParams());
        }
      }
    }

    #endregion

    #region Public Methods and Operators

    public XyPannerFolddownParams RebuildVector(PannerDownmix downmix)
    {
      XyPannerFolddownParams result;
      // A miss can only come from a value with no defined enum name, such as a cast integer. The
      // fresh instance returned then is not stored in the map.
      if (!this.folddownParams.TryGetValue(downmix, out result))
      {
        TraceSource.TraceEvent(TraceEventType.Error, 0, "GetFolddownParams failed to find params for entry {0}", downmix);
        result = new XyPannerFolddownParams();
      }

      return result;
    }

    #endregion
  }
}
