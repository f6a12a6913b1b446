/*
 * Builds a "Mute Group Masters" menu branch with one switch item for each Regular16 number.
 * ReducePage does not cache its result, so each call repeats the build.
 */
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIFramework;
using PRIRORA.NetworkTypes;

namespace ViewModel
{
  class DatabaseFactoryLineContext : ConditionServiceLineContext
  {
    public DatabaseFactoryLineContext()
    {
    }

    internal MenuListNode ReducePage()
    {
      MenuListNode mgPageHandle = RegisterTextFile("Mute Group Masters");

      // The range runs from Min to Max inclusive. Each number i becomes the caption suffix and the
      // fifth argument, and the fourth argument is always 0.
      for (int i = AssignerRegularityHelper.Min(AssignerRegularity.Regular16); i <= AssignerRegularityHelper.Max(AssignerRegularity.Regular16); i++)
      {
        mgPageHandle.AddChild(new FunctionMenuListNode(
            new SoftKeyFunctionMenuItem(
                "MG Master " + i,
                "MuteGroupingMasterSwitch",
                AssignerRegularity.Regular5,
                0,
                i,
                AssignerFunctionLocation.MonitorSource)));
      }
      return mgPageHandle;
    }
  }
}
