/*
 * Plain holder for one presence flag and four float readings, with no logic of its own.
 */
using System;

namespace AudioEngine
{
  internal class ActivityManager
  {
    // Flags.

    public bool SfpPresent { get; set; }

    // Values.
    public float RxPwr { get; set; }

    public float TxPwr { get; set; }

    public float Temp { get; set; }

    public float Vcc { get; set; }
  }
}
