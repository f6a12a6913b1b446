/*
 * Holds the shared metering trace source and helpers for meter numbers: JoinAspect accepts only 1
 * through 8191, and DetachBookmark returns 1, the lowest accepted number.
 */
using PRIRORA.Severity;
using System.Diagnostics;

namespace TempestDante.Metering
{
  internal static class CommandAttributeStubLoader
  {
    public static readonly System.Diagnostics.TraceSource eventInfo =
      new SeverityTraceSource("TempestDante.Metering", true);
  }

  internal static class ResourceTreeStubLoader
  {
    public const int groupCode = 0; // unspecified
    public const int setCount = 8191; // 2^13 - 1

    /// <summary>
    /// Example: 0 and 8192 give false, while 8191 gives true.
    /// </summary>
    public static bool JoinAspect(this int number)
    {
      return !(number <= groupCode ||
        number > setCount);
    }

    public static int DetachBookmark()
    {
      return 1;
    }
  }
}
