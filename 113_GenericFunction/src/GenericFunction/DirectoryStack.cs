using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.GenericFunctionLib
{
  /// <summary>
  /// A generic function that can be used to pass design-time genericFunctions around to other units, doesn't implement anything itself.
  /// </summary>
  internal abstract class DirectoryStack : MemoryFactory
  {
    /// <summary>
    /// Has no partners of its own; ListPath is always empty.
    /// </summary>
    protected DirectoryStack()
    {
    }
    public IEnumerable<FunctionContext> ListPath
    {
      get
      {
        return Enumerable.Empty<FunctionContext>();
      }
    }

  }
}
