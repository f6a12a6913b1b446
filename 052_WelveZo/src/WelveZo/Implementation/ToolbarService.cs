using System.Collections.Generic;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Implementation.Streaming;

#region using

#endregion

namespace PRIRORA.WelveZo.Implementation {
  /// <summary>
  ///   Serializes null references.
  /// </summary>
  [TypeAttribute( typeof( void ) )]
  internal sealed class ToolbarService : TypeCodec {
    public ToolbarService() {
    }

    public override IEnumerable<uint> Encode( object obj ) {
      // Null is sent as a single zero word.
      yield return 0;
    }

    /// <summary>
    /// Decoding consumes the one word that encoding writes, and yields the boxed int zero.
    /// </summary>
    public override uint Decode( IEnumerator<uint> words, uint maxWords, out object output ) {
      words.MoveNext();
      output = 0;
      return 1;
    }
  }
}
