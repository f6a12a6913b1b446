/*
 * Defines the front/rear link pan parameter: a 0 to 1 value for PanParameter.FrontRear that starts
 * at 0 and is paired with Depth. Of the FunctionEventArgs subclasses shown, only this one passes
 * true as the final base argument.
 */
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer.Common
{
  internal class OutlineSet : FunctionEventArgs
  {
    private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(0);

    public OutlineSet(string caption,
                      AssignerRegularity regularity,
                      int name,
                      int parentName,
                      PanSection panSection)
      : base(caption,
             regularity,
             name,
             parentName,
             StandardLegends.PanFrontRearLegends,
             panSection,
             defaultValue,
             0,
             1,
             DisplayAs.FrontRearLinkBackend,
             PanParameter.FrontRear,
             PanParameter.Depth,
             true)
    {
    }
  }
}
