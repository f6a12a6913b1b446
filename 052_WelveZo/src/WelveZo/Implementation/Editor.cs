/*
 * Packs a Version into one word with Major in the high 16 bits and Minor in the low 16, and
 * unpacks it, so 2.1 becomes 0x00020001.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.WelveZo;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Implementation
{
  internal static class Editor
  {
    public static uint SplitReference(this Version version)
    {
      return ((uint) version.Major << 16) | version.Minor;
    }

    public static Version ClearCommand(uint value)
    {
      return new Version(GetMajor(value), GetMinor(value));
    }

    public static Version ClearCommand(IEnumerator<uint> values)
    {
      // Only the first value taken from the enumerator is decoded.
      return ClearCommand(values.Take(1)[0]);
    }

    private static ushort GetMajor(uint value)
    {
      return (ushort) (value >> 16);
    }

    private static ushort GetMinor(uint value)
    {
      return (ushort) (value & 0xffff);
    }
  }
}
