#region using

using System;
using System.Collections.Generic;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Implementation.Streaming;

#endregion

namespace PRIRORA.WelveZo.Implementation {
  /// <summary>
  ///   Serializes 32 bit unsigned integers.
  /// </summary>
  [TypeAttribute( typeof( uint ) )]
  internal sealed class MemoryQueue : TypeCodec {
    public MemoryQueue() {
    }

    public override IEnumerable<uint> Encode( object obj ) {
      // A boxed int is unboxed as int before the cast; any other value is unboxed as uint.
      yield return obj is int ? ( uint )( int )obj : ( uint )obj;
    }

    /// <summary>
    /// maxWords is not checked; exactly one word is always consumed.
    /// </summary>
    public override uint Decode( IEnumerator<uint> words, uint maxWords, out object output ) {
      if ( !words.MoveNext() ) {
        throw new InvalidOperationException();
      }
      var word = words.Current;
      output = word;
      return 1;
    }
  }
}
