/*
 * Reports interop mode state and raises an event when it changes.
 */
using System;


namespace PRIRORA.ConsoleIO
{
  public interface IProvidesInteropMode
  {
    bool InInteropMode { get; }

    event EventHandler InteropModeChanged;
  }
}
