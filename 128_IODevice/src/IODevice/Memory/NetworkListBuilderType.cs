/*
 * Abstract IReadsMemory base whose subclasses supply single-word ReadMemory and ReadId. The other
 * members return fixed results without reading memory: the range and string reads give empty
 * values, and the conversions give false or an empty string.
 */
using System;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;

namespace PRIRORA.IODevice.Memory
{
  internal abstract class NetworkListBuilderType : IReadsMemory
  {
    protected NetworkListBuilderType()
    {
    }

    public abstract ushort ReadMemory(uint address);

    /// <summary>
    /// result is set to null before false is returned, so callers must check the return value
    /// before using result.
    /// </summary>
    public bool ConvertStringToWords(string theString, ushort maxWords, StringWriteStyles styles, out ushort[] result)
    {
      result = null;

      return false;
    }

    public string ConvertWordsToString(ushort[] words)
    {
      return String.Empty;
    }

    public abstract ushort ReadId(uint address);

    public ushort[] ReadMemory(uint address, uint length)
    {
      return new ushort[0];
    }

    public string ReadMemoryAsString(uint address, uint maxWords)
    {
      return String.Empty;
    }
  }
}
