namespace PRIRORA.NetworkTypes
{

  public static class LoudnessMeterSettingsExtensions
  {
    /// <summary>
    /// Returns an int that can be interpretted in the user preferences. The two values our caller cares about are 9 and 18.
    /// </summary>
    public static int ToInt( this LoudnessMeterScaleMax maxEnum )
    {
      // Every value other than Plus9 maps to 18, so a new scale maximum would be stored as 18.
      if( maxEnum == LoudnessMeterScaleMax.Plus9 )
      {
        return 9;
      }
      return 18;
    }

    /// <summary>
    /// Converts the int value to a LoudnessMeterScaleMax. Only 9 and 18 are valid. All other values will cause us to
    /// return LoudnessMeterScaleMax.Plus18 as our safe, default option.
    /// </summary>
    public static LoudnessMeterScaleMax ToLoudnessMeterScaleMax( this int intValue )
    {
      // Any stored number other than 9, including 0 or a corrupt value, reads back as Plus18.
      if( intValue == 9 )
      {
        return LoudnessMeterScaleMax.Plus9;
      }

      return LoudnessMeterScaleMax.Plus18;
    }
  }
}
