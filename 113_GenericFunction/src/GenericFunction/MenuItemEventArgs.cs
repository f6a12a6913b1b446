/*
 * Declares an abstract BookmarkType whose FormatResource always yields an empty sequence, plus a
 * static holder for a shared trace source.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.GenericFunctionLib
{
  internal abstract class MenuItemEventArgs : BookmarkType
  {

    protected MenuItemEventArgs()
    {

    }

    public IEnumerable<MethodStack> FormatResource
    {
      get { return Enumerable.Empty<MethodStack>(); }
    }
  }

  static class MenuAttribute{

    public static SeverityTraceSource nextPropStore =
      new SeverityTraceSource("EnumGenericAssignerFunction", true);
  }
  
}
