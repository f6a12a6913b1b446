using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer;
using PRIRORA.IpMidi.Daw;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;

namespace PRIRORA.AudioServer.DawControl.DawAssignerFunctions
{
  /// <summary>
  /// Base for controls linked to DAW messages; owns one handler per message and tracks whether the
  /// DAW has written a value since reset.
  /// </summary>
  public abstract class DawAssignerFunction : DisableableAssignerFunction
  {
    protected static readonly SeverityTraceSource s_trace = new SeverityTraceSource(@"DawAssignerFunction");

    /// <summary>
    /// Holds only send-enabled messages; receive-only handlers stay alive through their
    /// registration.
    /// </summary>
    private readonly Dictionary<DawControlMessage, DawControlMessageHandler> _dawControlMessageHandlers = new Dictionary<DawControlMessage, DawControlMessageHandler>();
    private readonly DawControlMessage _currentControlMessage;

    private readonly bool _sendOnAllPorts;

    private bool _hasReceivedFromDaw;
    private bool _receivesFromDaw;

    protected DawAssignerFunction(FunctionId functionId, string[] legends, DisplayAs displayAs, DawControlMessage dawControlMessage, bool sendsToDaw, bool receivesFromDaw, bool sendOnAllPorts = false)
      : base(functionId, displayAs, null, sendsToDaw ? InputValidity.Valid : InputValidity.Invalid, receivesFromDaw ? OutputValidity.Valid : OutputValidity.Invalid, DisplayUnits.Dimensionless, LedColourType.OffTransparent)
    {
      AddLegends(legends);

      _currentControlMessage = dawControlMessage;
      _sendOnAllPorts = sendOnAllPorts;
      _receivesFromDaw = receivesFromDaw;
      _hasReceivedFromDaw = false;
      // Regularity and Regular are read here during construction, so they must already be valid
      // after the base constructor.
      RegisterMessageHandler(dawControlMessage, sendsToDaw, receivesFromDaw);
    }

    public void AddAdditionalMessageHandler(DawControlMessage dawControlMessage, bool sendsToDaw, bool receivesFromDaw)
    {
      // Once any message receives from the DAW the flag stays set; it is never cleared.
      _receivesFromDaw = _receivesFromDaw || receivesFromDaw;
      RegisterMessageHandler(dawControlMessage, sendsToDaw, receivesFromDaw);
    }

    private void RegisterMessageHandler(DawControlMessage dawControlMessage, bool sendsToDaw, bool receivesFromDaw)
    {
      // Send-to-all only applies to handlers that actually send.
      var newHandler = new DawControlMessageHandler(dawControlMessage, Regularity, Regular, sendsToDaw && _sendOnAllPorts);
      if (receivesFromDaw)
      {
        newHandler.InputReceived += OnDawControlInputReceived;
      }
      if (sendsToDaw)
      {
        // Dictionary.Add throws if the same message is registered twice for sending.
        _dawControlMessageHandlers.Add(dawControlMessage, newHandler);
      }
    }

    public virtual void ResetToDefaultValue()
    {
      // Clearing the flag lets later default changes drive the displays again until the DAW
      // writes.
      _hasReceivedFromDaw = false;
      if (_receivesFromDaw)
      {
        WriteDefaultValueToDisplays();
      }
    }

    /// <summary>
    /// For continuous DAW controls (faders, encoders) where there's no display, maintain the hardware display state
    /// in sync with the default value, as long as no input has been received from the DAW since reset
    /// </summary>
    protected void UpdateOnDefaultValueChange()
    {
      if (_hasReceivedFromDaw == false)
      {
        WriteDefaultValueToDisplays();
      }
    }

    /// <summary>
    /// For those assigner functions for which UpdateOnDefaultValueChange will be called, this function should be overriden to return an appropriate value
    /// </summary>
    protected virtual ValueEventArgs GetDefaultValue()
    {
      PriroraAssert.Assert(false, "DawAssignerFunction.GetDefaultValue() must be overridden for objects which call it.");
      return null;
    }

    private void WriteDefaultValueToDisplays()
    {
      SendToDisplays(GetDefaultValue());
    }

    private void OnDawControlInputReceived(object sender, DawInputEventArgs eventArgs)
    {
      // Set before processing, so a default change during processing no longer overwrites the
      // displays.
      _hasReceivedFromDaw = true;
      ProcessDawInput(eventArgs.DawControlMessageType, eventArgs.Value);
    }

    /// <summary>
    /// For those assigner functions that will receive input from the DAW, this method should be overriden to process this input and write an
    /// appropriate value to the hardware's physical display
    /// </summary>
    protected virtual void ProcessDawInput(DawControlMessage dawControlMessage, DawControlValue valueToProcess)
    {
      PriroraAssert.Assert(false, "DawAssignerFunction.ProcessDawInput() must be overridden for objects which accept DAW input.");
    }

    /// <summary>
    /// For those assigner functions which will send data, this method should be overriden to send this data to the DAW
    /// </summary>
    protected override void Input(ValueEventArgs e)
    {
      PriroraAssert.Assert(false, "DawAssignerFunction.Input() must be overridden for objects which accept input from the assigner.");
    }

    /// <summary>
    /// Sends the specified DawControlValue on the currentControlMessage
    /// </summary>
    protected void SendToDaw(DawControlValue newDawValue)
    {
      SendToDaw(_currentControlMessage, newDawValue);
    }

    /// <summary>
    /// Sends the specified DawControlValue for the specified DawControlMessage
    /// </summary>
    protected void SendToDaw(DawControlMessage dawControlMessage, DawControlValue newDawValue)
    {
      DawControlMessageHandler messageHandler;
      if (_dawControlMessageHandlers.TryGetValue(dawControlMessage, out messageHandler))
      {
        messageHandler.SendMessage(newDawValue);
      }
      else
      {
        // Messages not registered for sending are traced and dropped instead of throwing.
        s_trace.TraceEvent(TraceEventType.Error, 0, "SendToDaw Requested for {0} but {1} hasn't been registered for sending.", Id, dawControlMessage);
      }
    }
  }
}
