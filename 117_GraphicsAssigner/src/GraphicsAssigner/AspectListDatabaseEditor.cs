/*
 * Computes a 32-bit FNV-1a hash of a string, returning 0 for null.
 */
using System;

namespace GraphicsAssigner
{
  internal sealed class AspectListDatabaseEditor
  {
    internal static UInt32 BatchBuildMemory(string text)
    {
      unchecked // handle possible overflows
      {
        UInt32 hash = 0;

        if (text != null)
        {
          hash = (UInt32)2166136261;
          for (int index = 0; index < text.Length; ++index)
          {
            // Each UTF-16 char, not each byte, is XORed in before multiplying by the FNV prime.
            hash = (text[index] ^ hash) * (UInt32)16777619;
          }
        }

        return hash;
      }
    }
  }
}
