/*
 * Converts a ParameterId to its single wire word and back, reading that word as one big-endian
 * four-byte value.
 */
using System.Collections.Generic;
using PRIRORA.WelveZo;

namespace PRIRORA.WelveZo.Implementation
{
  internal static class ActionQueue
  {
    public static IEnumerable<uint> SplitReference(this ParameterId parameterId)
    {
      yield return (uint)parameterId;
    }

    public static ParameterId ClearCommand(IEnumerator<byte> bytes)
    {
      return (ParameterId) bytes.SearchDevice();
    }
  }
}
