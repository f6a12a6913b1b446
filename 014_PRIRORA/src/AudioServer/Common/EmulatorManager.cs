/*
 * Defines the pan depth block as a 0 to 100 value for PanParameter.Depth, shown front to rear,
 * paired with the FrontRear parameter and clamped through XyPanner.LimitDepth.
 */
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;

namespace AudioServer.Common
{
  /// <summary>
  ///   Pan Depth pan processing block
  /// </summary>
  internal class EmulatorManager : CommandDictionary
  {
    private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(100);
    /// <summary>
    /// The base gets one of these two defaults depending on commandsLimitedByOtherDimension; both
    /// hold 100, so the start value is 100 either way and the flag is also forwarded as the last
    /// base argument.
    /// </summary>
    private static readonly RealValueEventArgs limitedDefaultValue = new RealValueEventArgs(100);

    public EmulatorManager(string caption,
                           AssignerRegularity regularity,
                           int name,
                           int parentName,
                           PanSection panSection,
                           bool commandsLimitedByOtherDimension = false)
      : base(caption,
             regularity,
             name,
             parentName,
             StandardLegends.PanDepthLegends,
             panSection,
             commandsLimitedByOtherDimension ? limitedDefaultValue : defaultValue,
             0,
             100,
             DisplayAs.FrontRearBackend,
             PanParameter.Depth,
             PanParameter.FrontRear,
             new MethodList(XyPanner.LimitDepth),
             commandsLimitedByOtherDimension)
    {
    }
  }
}
