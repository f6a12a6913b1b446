/*
 * Tests whether two doubles lie within maxUlps representable values of each other. Each bit
 * pattern is mapped to an integer that grows with the double's value, so neighbouring doubles
 * differ by one; a negative maxUlps always gives false.
 */
using System;
using System.Runtime.InteropServices;


namespace PRIRORA.UtilsLib
{
  public static class StreamSetServerLayout
  {
    public static bool EnablePane(this double value, double other, long maxUlps = 5)
    {
      return AreClose(value, other, maxUlps);
    }


    private static bool AreClose(double value, double other, long maxUlps)
    {
      long first = ToOrderedBits(value);
      long second = ToOrderedBits(other);
      ulong distance = unchecked((ulong)(first > second ? first - second : second - first));
      return maxUlps >= 0 && distance <= (ulong)maxUlps;
    }


    private static long ToOrderedBits(double value)
    {
      long bits = ToBits(value);
      if (bits >= 0) return bits;
      // Negative doubles have negative bit patterns; subtracting from long.MinValue mirrors them
      // below zero, so -0.0 maps to 0 just like +0.0.
      return long.MinValue - bits;
    }


    private static long ToBits(double value)
    {
      DoubleLongUnion union = default(DoubleLongUnion);
      union.doubleValue = value;
      return union.longValue;
    }

    [StructLayout(LayoutKind.Explicit)]
    private struct DoubleLongUnion
    {
      [FieldOffset(0)]
      public readonly long longValue;
      [FieldOffset(0)]
      public double doubleValue;
    }
  }
}
