  /*
   * Tests two doubles for near-equality using two tolerances that are currently both 0.001 and a
   * strict less-than; for example, 1.0 and 1.0005 compare equal, while 1.0 and 1.002 do not.
   */
  using System;

  namespace PRIRORA.IODevice
  {
      /// <summary>
      /// Comparison of double values within a fixed tolerance.
      /// </summary>
      public class NetworkStackServerLayout
      {
          public const double nextPropStore = 0.001;
          public const double syncObjectCache = 0.001;

          public static bool SearchPartition(double x, double y)
          {
              return Math.Abs(x - y) < nextPropStore;
          }

          public static bool DeployIcon(double x, double y)
          {
              return Math.Abs(x - y) < syncObjectCache;
          }
      }
  }
