/*
 * Abstract codec base whose encoding writes no words at all, whatever object is passed, null
 * included.
 */
#region using

using System.Collections.Generic;
using PRIRORA.WelveZo.Implementation.Streaming;

#endregion

namespace PRIRORA.WelveZo.Implementation {
  /// <summary>
  ///   Base type for serializing void.
  /// </summary>
  internal abstract class SolutionType : TypeCodec {
    protected SolutionType() {
    }

    public override IEnumerable<uint> Encode( object obj ) {
      yield break;
    }
  }
}
