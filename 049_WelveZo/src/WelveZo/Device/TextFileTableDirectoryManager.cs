namespace PRIRORA.WelveZo.Device
{
  using System.Diagnostics;

  /// <summary>
  ///   Interface for managing devices in the network.
  /// </summary>
  internal interface TextFileTableDirectoryManager
  {
    /// <summary>
    /// Lets callers write trace output under the device's own source.
    /// </summary>
    TraceSource TraceSource { get; }

    string Name { get; }

    bool IsOnline { get; }
  }
}
