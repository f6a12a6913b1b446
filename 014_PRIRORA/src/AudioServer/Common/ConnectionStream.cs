/*
 * Defines the pan height block as a 0 to 100 value for PanParameter.Height, shown bottom to top,
 * paired with the BottomTop parameter and clamped through XyPanner.LimitHeight.
 */
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;

namespace AudioServer.Common
{
  /// <summary>
  ///   Pan Height pan processing block
  /// </summary>
  internal class ConnectionStream : CommandDictionary
  {
    private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(100);
    /// <summary>
    /// The base gets one of these two defaults depending on commandsLimitedByOtherDimension; as
    /// written both hold 100, so the start value is 100 either way and the flag also goes to the
    /// base as its last argument.
    /// </summary>
    private static readonly RealValueEventArgs limitedDefaultValue = new RealValueEventArgs(100);

    public ConnectionStream(string caption,
                            AssignerRegularity regularity,
                            int name,
                            int parentName,
                            PanSection panSection,
                            bool commandsLimitedByOtherDimension = false)
      : base(caption,
             regularity,
             name,
             parentName,
             StandardLegends.PanHeightLegends,
             panSection,
             commandsLimitedByOtherDimension ? limitedDefaultValue : defaultValue,
             0,
             100,
             DisplayAs.BottomTopBackend,
             PanParameter.Height,
             PanParameter.BottomTop,
             new MethodList(XyPanner.LimitHeight),
             commandsLimitedByOtherDimension)
    {
    }
  }
}
