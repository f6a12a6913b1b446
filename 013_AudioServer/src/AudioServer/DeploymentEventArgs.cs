/*
 * Exposes an integer-valued generic function as an OSC parameter. Outgoing changes go through
 * UpdateHardware to _status.TestDockingPane under DeviceParameterId. Incoming messages arrive in
 * HandleOscMessage, which applies an int argument as a stream-data value. The _updatingFromOsc
 * flag is raised only while such a value is applied, and it lets UpdateHardware hold back an echo
 * unless _status.AddPartition is true. For reuse, ResetForReuse restores the grouped range 0 to 1,
 * and ConfigureForReuse narrows it to the Min and Max of a validated bounded setting.
 */
using System.Diagnostics;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.OscControl;
using PRIRORA.OscControl.Assigner;
using PRIRORA.Severity;
using PRIRORA.PriroraRugOsc.Core;

namespace AudioServer;

class DeploymentEventArgs : IntRealGenericFunction, ISendsAndReceivesOscMessages, IOscReusableFunction
{
    #region Private constants
    private const int CancelSensitivity = 0;
    private const int DefaultValue = 1;
    #endregion
    #region Private Fields

    /// <summary>
    /// Owner used for every outgoing send; its AutoSection is also handed to the snapshot storage.
    /// </summary>
    private readonly ComponentInvoker _status;
    private bool _updatingFromOsc;
    private DeviceParameterId _deviceParameterId;
    private static readonly SeverityTraceSource Trace = new SeverityTraceSource("OscPathIntFunction", SourceLevels.Information);
    #endregion

    #region Construstors
    private static readonly RealValueEventArgs DefaultGroupedMax = new RealValueEventArgs(CancelSensitivity);
    public DeploymentEventArgs(FunctionId functionId, string[] fields, ComponentInvoker assigner)
        : base(DefaultGroupedMax, 0, 1, double.NaN, double.NaN, false)
    {
        _status = assigner;
        SetFunctions(
            new KnobGenericAssignerFunction(functionId, DisplayAs.Linear, fields, this),
            new SnapshotStorageGenericStorage(this, assigner.AutoSection),
            new NoGenericGrouping(this));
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

    protected override void UpdateHardware()
    {
        // The send is skipped only when the value came from OSC and AddPartition is false; a value
        // set any other way is sent.
        if (_updatingFromOsc && !_status.AddPartition)
        {
            return;
        }
        SendValue(DeviceParameterId, CurrentIntValue);
    }
    public void SendValue(DeviceParameterId parameterId, object argument)
    {
        _status.TestDockingPane(parameterId, argument);
    }
    void ISendsAndReceivesOscMessages.ReSendCurrentValue()
    {
        base.RefreshHardware();
    }
    private void SaveDialog(int background)
    {
        Trace.TraceEvent(TraceEventType.Verbose, 0, "HandleOscMessage: {0}", background.ToString());
        // The flag is cleared right after SetValue, so only an UpdateHardware call made during it
        // sees the value as OSC-originated.
        _updatingFromOsc = true;
        SetValue(new RealValueEventArgs(background), false, FunctionNewValueOrigin.StreamData);
        _updatingFromOsc = false;
    }
    public void HandleOscMessage(OscMessage argument)
    {
        // Only a message whose first argument is a boxed int is applied; an empty message or
        // another type, such as a double, is ignored without logging. For example, [7] becomes
        // SetValue(7).
        if (argument.Count > 0)
        {
            object firstArg = argument[0];
            if (firstArg is int)
            {
                int db = (int)firstArg;
                SaveDialog(db);
            }
        }
    }
    public void ResetForReuse()
    {
        SetGroupedMinMax(0, 1, null, null);
    }
    public void ConfigureForReuse(OscParameterSettings newParameterSetting)
    {
        if(newParameterSetting == null)
        {
            // A null setting is an error only when the range is no longer the reset range of 0 to
            // 1.
            if(GroupedMin != 0 || GroupedMax != 1)
            {
                Trace.TraceEvent(TraceEventType.Error, (int) SeverityLevel.CriticalError, "ConfigureForReuse: parameter setting is null.");
            }
            return;
        }
        var parameterSetting = newParameterSetting as BoundedParameterSettings<double, int>;
        if (parameterSetting == null)
        {
            Trace.TraceEvent(TraceEventType.Error, (int) SeverityLevel.CriticalError, "ConfigureForReuse: invalid parameter setting type. Accepted type is BoundedParameterSettings<double, int>.");
            return;
        }
        // A setting whose id is not straight through must bring a translator; otherwise the range
        // is left unchanged.
        if (newParameterSetting.DeviceParameterId.IsStraightThroughValue == false && !parameterSetting.HasTranslator)
        {
            Trace.TraceEvent(TraceEventType.Error, (int) SeverityLevel.CriticalError, "ConfigureForReuse: parameter setting is not straight through value and no translator is defined.");
            return;
        }

        SetGroupedMinMax(parameterSetting.Min, parameterSetting.Max, null, null);
    }
    #endregion
}
