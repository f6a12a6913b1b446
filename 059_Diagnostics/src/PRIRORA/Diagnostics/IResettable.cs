/*
 * Contract for objects that can be reset and report their last reset time.
 */
using System;

namespace PRIRORA.Diagnostics
{
  public interface IResettable
  {
    void Reset();
    DateTime LastResetTime { get; }
  }
}
