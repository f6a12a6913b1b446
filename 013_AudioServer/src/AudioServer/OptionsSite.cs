/*
 * Bridges a path label between the assigner and an OSC device. The constructor wires a
 * DisplayIfValid control to the assigner's PathLabel as not writeable. Each change stores the long
 * name and pushes it through _status.TestDockingPane once DeviceParameterId is set. Incoming OSC
 * carrying a single string is sent back to that control as a name to store.
 */
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctions;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.PriroraRugOsc;
using PRIRORA.OscControl;
using PRIRORA.Severity;
using PRIRORA.PriroraRugOsc.Core;
using PRIRORA.UtilsLib;

namespace AudioServer;

/// <summary>
/// Sends the path label to the device and stores names received from it. SendValue is empty;
/// outgoing text goes through ChangeTeltanex.
/// </summary>
class OptionsSite : ISendsAndReceivesOscMessages
{
    private readonly DisplayIfValidEventAssignerControl _messagesFilter;
    private readonly ComponentInvoker _status;
    private string _freeList;
    private DeviceParameterId _deviceParameterId;
    private static readonly SeverityTraceSource Trace = new SeverityTraceSource("OscLabelManager");

    #region Construstors
    public OptionsSite(ComponentInvoker assigner)
    {
        _status = assigner;
        _messagesFilter = new DisplayIfValidEventAssignerControl("OscLabel", assigner.Regularity, assigner.Regular, 0);
        _messagesFilter.DisplayIfValidChanged += OnFreeChanged;
        // The handler is attached before AssignByName, so any change raised during assignment is
        // already caught.
        PRIRORA.AssignerLib.Assigner.TheAssigner.AssignByName(_messagesFilter, "PathLabel", _status.Regularity, _status.Regular, 0, AssignerFunctionLocation.NotWriteable);
    }
    #endregion

    #region Public Properties

    public DeviceParameterId DeviceParameterId
    {
        get { return _deviceParameterId; }
        set { _deviceParameterId = value; }
    }

    #endregion

    #region Private Methods

    private void OnFreeChanged(object sender, ValueEventArgs argument)
    {
        
        // A value that is not a name-display argument clears the label to an empty string.
        _freeList = argument is NameDisplayValueEventArgs keepItem ? keepItem.LongName : string.Empty;
        ChangeTeltanex();
    }

    #endregion

    #region Public Methods

    public void SendValue(DeviceParameterId parameterId, object argument)
    {
    }

    #endregion

    #region Explicit Interface Methods

    void ISendsAndReceivesOscMessages.ReSendCurrentValue()
    {
        ChangeTeltanex();
    }

    private void ChangeTeltanex()
    {
        // Nothing is sent until DeviceParameterId is set; the label kept in _freeList goes out on
        // the next change or on ReSendCurrentValue.
        if (DeviceParameterId == null)
        {
            return;
        }

        _status.TestDockingPane(DeviceParameterId, _freeList);
    }

    void ISendsAndReceivesOscMessages.HandleOscMessage(OscMessage integerUri)
    {
        int count = integerUri.Count;
        if (count == 0)
        {
            Trace.TraceEvent(TraceEventType.Information, 0, "Received no arguments.");
            return;
        }
        // Exactly one argument is required; a single non-string argument is ignored without
        // logging.
        if (count > 1)
        {
            Trace.TraceEvent(TraceEventType.Information, 0, "Received multiple arguments - cannot determine what to do with them.");
            return;
        }
        if (integerUri[0] is string)
        {
            string name = (string) integerUri[0];
            _messagesFilter.Send(new LongNameSetValueEventArgs(name, NameEditStatus.Store));
        }
    }

    #endregion
}
