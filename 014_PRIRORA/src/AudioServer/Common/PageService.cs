/*
 * Defines the left/right pan parameter: a value for PanParameter.LeftRight that runs from -1 to 1,
 * starts centred at 0, is shown with the left/right legends and is paired with Width, with the
 * final base flag false.
 */
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer.Common
{
  internal class PageService : FunctionEventArgs
  {
    private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(0);

    public PageService(string caption,
                       AssignerRegularity regularity,
                       int name,
                       int parentName,
                       PanSection panSection)
      : base(caption,
             regularity,
             name,
             parentName,
             StandardLegends.PanLeftRightLegends,
             panSection,
             defaultValue,
             -1,
             1,
             DisplayAs.LeftRightBackend,
             PanParameter.LeftRight,
             PanParameter.Width,
             false)
    {
    }
  }
}
