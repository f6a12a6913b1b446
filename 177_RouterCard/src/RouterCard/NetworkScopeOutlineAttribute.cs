using System.Diagnostics;
using PRIRORA.IODevice;
using PRIRORA.MidiIO;
using PRIRORA.NetworkTypes.MidiLib;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.IO;

namespace RouterCard
{
  /// <summary>
  /// Task particular implementation of an MIDI output device
  /// </summary>
  sealed class NetworkScopeOutlineAttribute: OutputDriverBase
  {
    private readonly DeviceIO               deviceIO;
    private readonly MidiController midiController;
    /// <summary>
    /// Passed with every send to select the device in the chain.
    /// </summary>
    private int                      daisyChainIndex;


    /// <summary>
    /// Initialize a new instance of the <see cref="NetworkScopeOutlineAttribute"/> class.
    /// </summary>
    /// <param name="deviceIO">The I/O details for the port</param>
    /// <param name="midiController">The port driver object</param>
    /// <param name="trace">The trace to which to write trace entries</param>
    public NetworkScopeOutlineAttribute(DeviceIO deviceIO, 
                             MidiController midiController,
                             SeverityTraceSource               trace)
      : base(deviceIO.NetIO.Index, trace)
    {
      this.deviceIO = deviceIO;
      this.midiController = midiController;
    }

    /// <summary>
    /// Get the I/O details for the port
    /// </summary>
    public DeviceIO GeneratePage
    {
      get { return deviceIO; }
    }

    /// <summary>
    /// Gets or sets the index of the device in a chain (daisy chain).
    /// </summary>
    /// <remarks>
    /// The device name is built up from the hardware backwards, so this value is the count
    /// of and index into the devices from the the device instance that outputs the MIDI.
    /// </remarks>
    internal int DaisyChainIndex
    {
      get { return daisyChainIndex; }
      set { daisyChainIndex = value; }
    }

    /// <summary>
    /// See the OutputDriverBase.SendMessageToHardware documentation.
    /// </summary>
    /// <param name="midiMessage">The message to send</param>
    protected override void SendMessageToHardware(MidiMessage midiMessage)
    {
      // A null message is dropped silently, while a message with a null buffer is traced as a
      // warning.
      if (midiMessage == null)
        return;

      var buffer = midiMessage.Message;
      if (buffer == null)
      {
        Trace.TraceEvent(TraceEventType.Warning, 0, "SendMessageToHardware: empty message");
        return;
      }

      // The raw buffer goes to the controller with the daisy-chain index, and the send is traced
      // only afterwards.
      midiController.SendData(buffer, DaisyChainIndex);
      Trace.TraceEvent(TraceEventType.Verbose, 0, "SendMessageToHardware: sent {0}", midiMessage);
    }
  }
}
