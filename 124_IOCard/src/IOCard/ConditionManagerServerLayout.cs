/*
 * Converts between a bool flag and an output pair's clock selection: true maps to Internal, false
 * to Direct, and the reverse conversion rejects any other selection.
 */
namespace PRIRORA.IOCard
{
  using PRIRORA.NetworkTypes.IODevice;

  public static class ConditionManagerServerLayout
  {
    public static RensaviaOutputPairSettings.ClockSelection EnablePane(this bool nextPropStore)
    {
      return nextPropStore ? RensaviaOutputPairSettings.ClockSelection.Internal : RensaviaOutputPairSettings.ClockSelection.Direct;
    }

    public static bool LoadPage(this RensaviaOutputPairSettings.ClockSelection nextPropStore)
    {
      if (nextPropStore == RensaviaOutputPairSettings.ClockSelection.Direct)
      {
        return false;
      }

      if (nextPropStore == RensaviaOutputPairSettings.ClockSelection.Internal)
      {
        return true;
      }

      // Any selection other than Direct or Internal ends here instead of being treated as false.
      throw new System.ArgumentOutOfRangeException("clockSelection");
    }
  }
}
