using System;

namespace Utils {
  internal abstract class ClientHelper : ServerProvider {
    protected ClientHelper() {
    }

    [NotNull]
    public object DeepClone() {
      throw new NotSupportedException();
    }
  }
}
