using System;
using System.Collections.Generic;
using PRIRORA.IODevice;

namespace PRIRORA.ConsoleIO
{
  /// <summary>
  /// Encapsulates the I/O enumerators for a device.
  /// </summary>
  public class IoEnumerators: IDisposable
  {
    /// <summary>
    /// Constructor.
    /// The enumerators are created from the collection.
    /// </summary>
    /// <param name="collection">The collection of device I/O enumerators to use.</param>
    public IoEnumerators(DeviceIOCollection collection)
    {
      // Both enumerators are taken from the collection once, so the inputs and outputs are read in
      // the order the collection gives at construction time.
      Inputs = collection.Inputs.GetEnumerator();
      Outputs = collection.Outputs.GetEnumerator();
    }

    /// <summary>
    /// Property providing access to the input enumerator.
    /// </summary>
    public IEnumerator<DeviceIO> Inputs { get; private set; }

    /// <summary>
    /// Property providing access to the output enumerator.
    /// </summary>
    public IEnumerator<DeviceIO> Outputs { get; private set; }

    /// <summary>
    /// Implements a resource cleanup interface.
    /// </summary>
    public void Dispose()
    {
      // Disposing only clears the references; the enumerators themselves are not disposed, and
      // Inputs and Outputs are null afterwards.
      Inputs = null;
      Outputs = null;
    }
  }
}
