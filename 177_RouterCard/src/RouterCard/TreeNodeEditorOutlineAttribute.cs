using PRIRORA.IODevice;
using PRIRORA.MidiIO;
using PRIRORA.Severity;

namespace RouterCard
{
  /// <summary>
  /// Make MIDI input functions available for use by the router card.
  /// </summary>
  sealed class TreeNodeEditorOutlineAttribute : InputDriverBase
  {
    /// <summary>
    /// Kept so the port's I/O details can be read back through GeneratePage.
    /// </summary>
    private readonly DeviceIO deviceIO;

    /// <summary>
    /// Initialize a new instance of the <see cref="TreeNodeEditorOutlineAttribute"/> class.
    /// </summary>
    /// <param name="deviceIO">The I/O details for an MIDI port</param>
    /// <param name="trace">The trace to which to write trace entries</param>
    public TreeNodeEditorOutlineAttribute(DeviceIO deviceIO, SeverityTraceSource trace)
      : base(deviceIO.NetIO.Index, trace)
    {
      this.deviceIO = deviceIO;
    }

    /// <summary>
    /// Get the I/O details for the port
    /// </summary>
    public DeviceIO GeneratePage
    {
      get { return deviceIO; }
    }

  }
}
