/*
 * Abstract ServerProvider subtype whose DeepClone always throws NotSupportedException instead of
 * returning a copy.
 */
using JetBrains.Annotations;
using System;

namespace PRIRORA.UtilsLib {
  internal abstract class ClientHelper : ServerProvider {
    protected ClientHelper() {
    }

    [NotNull]
    public object DeepClone() {
      throw new NotSupportedException();
    }
  }
}
