/*
 * Defines the bottom/top link pan parameter: a 0 to 1 value for PanParameter.BottomTop that starts
 * at 0, uses the bottom/top legends and link display, and is paired with Height, passing false as
 * the final base flag.
 */
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer.Common
{
  internal class PartitionAttribute : FunctionEventArgs
  {
    private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(0);

    public PartitionAttribute(string caption,
                              AssignerRegularity regularity,
                              int name,
                              int parentName,
                              PanSection panSection)
      : base(caption,
             regularity,
             name,
             parentName,
             StandardLegends.PanBottomTopLegends,
             panSection,
             defaultValue,
             0,
             1,
             DisplayAs.BottomTopLinkBackend,
             PanParameter.BottomTop,
             PanParameter.Height,
             false)
    {
    }
  }
}
