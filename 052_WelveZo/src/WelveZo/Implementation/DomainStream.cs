  /*
   * Converts int values to and from a single 32-bit wire word, and is exported through MEF as a
   * TypeCodec for int.
   */
  using System.Collections.Generic;
  using System.ComponentModel.Composition;
  using System;
  using PRIRORA.WelveZo;
  using PRIRORA.WelveZo.Implementation.Streaming;
  
  namespace PRIRORA.WelveZo.Implementation {
      [TypeAttribute(typeof(int), false)]
      [Export(typeof(TypeCodec))]
      sealed class DomainStream : TypeCodec {
          public DomainStream() {
          }
  
          public override IEnumerable<uint> Encode(object obj) {
              // The bit pattern is kept, so in an unchecked context -1 becomes 0xFFFFFFFF.
              yield return (uint)(int)obj;
          }
  
          public override uint Decode(IEnumerator<uint> words, uint maxWords, out object output) {
              if (!words.MoveNext())
              {
                  throw new InvalidOperationException();
              }
  
              var word = words.Current;
              output = (int)word;
              // Reports one word consumed; an exhausted enumerator throws instead.
              return 1;
          }
      }
  }
