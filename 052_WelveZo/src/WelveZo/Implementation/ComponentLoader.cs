/*
 * Reads and writes 32-bit words as four big-endian bytes, one word at a time or several in
 * sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.WelveZo.Implementation
{
  internal static class ComponentLoader
  {
    public const int parentName = 4;

    public static uint SearchDevice(this IEnumerator<byte> bytes)
    {
      uint result = 0;

      for (var i = 1; i <= 4; i++)
      {
        if (!bytes.MoveNext())
          throw new ArgumentException("Enumerator failed to yield sufficient bytes");

        uint toOrFrom = bytes.Current;
        if (i != 0)
        {
          // The shifts are 24, 16, 8 and 0 for i = 1 to 4, so the bytes 0x01 0x02 0x03 0x04 give
          // 0x01020304.
          var shift = (ComponentLoader.parentName - i) << 3;
          toOrFrom <<= shift;
        }
        result |= toOrFrom;
      }

      return result;
    }

    public static uint[] AllocateTemplate(this IEnumerator<byte> bytes, uint count)
    {
      var result = new uint[count];

      for (var i = 0; i < count; i++)
        result[i] = bytes.SearchDevice();

      return result;
    }

    public static IEnumerable<byte> CheckAction(this IEnumerable<uint> values)
    {
      // BitConverter emits host byte order; reversing each four-byte array gives big-endian output
      // on little-endian hosts, matching SearchDevice.
      return values.Select(BitConverter.GetBytes).SelectMany(ReverseBytes);
    }

    private static IEnumerable<byte> ReverseBytes(byte[] bytes)
    {
      return bytes.Reverse();
    }
  }
}
