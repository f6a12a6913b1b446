namespace PRIRORA.NetworkTypes
{
  public static class FftAnalyserEx
  {
    /// <summary>
    /// Returns true if this was a FX rack mode. False if not.
    /// </summary>
    public static bool IsControllerFxRackType( this FftOverlayControllerType type )
    {
      // Any value other than None and Path counts as an FX rack mode, so a newly added enum member
      // is treated as an FX rack type by default.
      return type != FftOverlayControllerType.None && type != FftOverlayControllerType.Path;
    }
  }
}
