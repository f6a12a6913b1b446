/*
 * A boolean generic function for a stereo-link flag, starting at true, that exchanges its value
 * with an OSC device. At construction its DeviceParameterId is chosen from the assigner's
 * regularity through DeploymentQueue.GetTypeFromRegularity; when no id applies, nothing is sent.
 * UpdateHardware encodes the value with RegistryEventArgs.FreeCondition and sends it.
 * HandleOscMessage decodes a double with RegistryEventArgs.BuildAssistant and applies it as stream
 * data. Both paths then call _status.GenerateBitmap.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using AudioServer.Common.Settings.Osc;
using PRIRORA.GenericFunctionLib;
using PRIRORA.Osc;
using PRIRORA.NetworkTypes;
using PRIRORA.OscControl;
using PRIRORA.UtilsLib;
using PRIRORA.OscControl.Assigner;
using PRIRORA.PriroraRugOsc.Core;

namespace AudioServer;

[SuppressMessage("StyleCop.CSharp.LayoutRules", "SA1502:ElementMustNotBeOnSingleLine", Justification = "Reviewed.")]
[SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1123:DoNotPlaceRegionsWithinElements", Justification = "Code grouping.")]
class RegistryDesigner : BoolGenericFunction, ISendsAndReceivesOscMessages
{
    #region Private Fields

    private readonly ComponentInvoker _status;
    /// <summary>
    /// Used only by ReSendCurrentValue, which sends through it instead of SendValue.
    /// </summary>
    private readonly Action<DeviceParameterId, object> _assignCallback;
    private bool _updatingFromOsc;
    private DeviceParameterId _deviceParameterId;
    #endregion

    #region Construstors

    public RegistryDesigner(string assignerNameType, AssignerRegularity assignerEndpointMaster, int assignerEndpointNumber, string[] fields, ComponentInvoker assigner, Action<DeviceParameterId, object> assignConnector)
        : base(BoolValueEventArgs.True, false)
    {
        _status = assigner;
        _assignCallback = assignConnector;
        SwitchGenericAssignerFunction switchAssignerFunction = new SwitchGenericAssignerFunction(new FunctionId(assignerNameType, assignerEndpointMaster, assignerEndpointNumber, 0), fields, this);

        SetFunctions(
            switchAssignerFunction,
            new ShowfileStorageGenericStorage(this),
            new NoGenericGrouping(this));

        // This must run after _status is set, since the lookup reads _status.Regularity.
        DeviceParameterId = GetOscTemplateParameterId();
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

    private DeviceParameterId GetOscTemplateParameterId()
    {
        AssignerLogicalEndpoint type = DeploymentQueue.GetTypeFromRegularity(OscDeviceType.Assigner, _status.Regularity);
        DeviceParameterId id = null;

        // ChStrip and MixBus each get their own bitfield id; every other endpoint leaves the id
        // null.
        if (type.Equals(AssignerLogicalEndpoint.ChStrip))
        {
            id = LisaOscProtocol.IsChanStereoLinkActiveBitfield;
        }

        if (type.Equals(AssignerLogicalEndpoint.MixBus))
        {
            id = LisaOscProtocol.IsMixStereoLinkActiveBitfield;
        }

        return id;
    }

    protected override void UpdateHardware()
    {
        // An OSC-originated change is not echoed back unless AddPartition is true.
        if (_updatingFromOsc && !_status.AddPartition)
        {
            return;
        }

        DeviceParameterId deviceParameterId = DeviceParameterId;

        if (deviceParameterId == null)
        {
            return;
        }

        // The bitmap is regenerated only after a send; a null id returns before either step.
        SendValue(deviceParameterId, RegistryEventArgs.FreeCondition(CurrentBoolValue.BoolValue));
        _status.GenerateBitmap();
    }

    #endregion

    #region Public Methods

    public void SendValue(DeviceParameterId parameterId, object argument)
    {
        _status.TestDockingPane(parameterId, argument);
    }

    #endregion

    #region Interface Methods

    public void ReSendCurrentValue()
    {
        // With no id nothing is resent; this path does not call GenerateBitmap.
        if (DeviceParameterId == null)
        {
            return;
        }

        _assignCallback.Invoke(DeviceParameterId, RegistryEventArgs.FreeCondition(CurrentBoolValue.BoolValue));
    }

    [SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1127:GenericTypeConstraintsMustBeOnOwnLine", Justification = "Reviewed.")]
    public void HandleOscMessage(OscMessage message)
    {
        if (message.Count > 0)
        {
            object firstArg = message[0];
            // Only a boxed double is accepted. An int, a string or an empty message falls through
            // to the assertion, whose text reports the address, the argument count and the first
            // argument's type, or null when there are no arguments.
            if (firstArg is double)
            {
                double db = (double)firstArg;
                // The flag covers only SaveDialog, so an UpdateHardware call made inside it can
                // skip sending the value back.
                _updatingFromOsc = true;
                SaveDialog(db);
                _updatingFromOsc = false;
                return;
            }
        }

        Type oscArgType = message.Count > 0 ? message[0].GetType() : null;
        PriroraAssert.Fail(string.Format(
                           "{0}.{1} received invalid argument. OscAddress: {2}; argument count: {3}; arg type: {4}",
                           "LisaLinkModeFunction", "HandleOscMessage", message.Address, message.Count, oscArgType != null ? oscArgType.ToString() : "null"));

    }
    #endregion

    private void SaveDialog(double arguments)
    {
        SetValue(new BoolValueEventArgs(RegistryEventArgs.BuildAssistant(arguments)), false, FunctionNewValueOrigin.StreamData);
        _status.GenerateBitmap();
    }
}
