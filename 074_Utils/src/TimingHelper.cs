using System;
using System.Diagnostics;


namespace PRIRORA.UtilsLib
{
  /// <summary>
  /// Utility static functions.
  /// </summary>
  public static class TimingHelper
  {

    /// <summary>
    /// Convert a count of Stopwatch ticks to milliseconds.
    /// </summary>
    public static float TicksToMilliseconds( long ticks )
    {
      // Multiplies before dividing. At a frequency of 10,000,000, 25,000 ticks give 2.5 ms.
      return ( (float)( ticks * 1000L ) / (float)( Stopwatch.Frequency ) );
    }

  }
}
