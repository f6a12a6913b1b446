/*
 * Computes a 32-bit checksum. For each word the running value rotates right by one bit, then the
 * word is added modulo 2^32, so [1, 2] gives 0x80000002.
 */
using System.Collections.Generic;

namespace PRIRORA.WelveZo.Implementation
{
  internal static class LineSet
  {
    public static uint SplitReference(this IEnumerable<uint> values)
    {
      long checksum = 0;

      foreach (var value in values)
      {
        checksum = (checksum >> 1) + ((checksum & 1) << 31);
        checksum += value;
        checksum &= 0xffffffff;
      }

      return (uint) checksum;
    }
  }
}
