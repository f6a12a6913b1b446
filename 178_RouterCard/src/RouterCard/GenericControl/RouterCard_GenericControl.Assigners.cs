/*
 * Binds generic-control parameters and assigner functions to router cards found among the devices
 * hosted on a port. A per-device controller attaches a boolean clear-attention-LEDs control to its
 * router card's clear-all net parameter, granting Tx control only when the device settings report
 * HostHasTx. A per-port slot table maps the ADC inputs of the first two hosted cards onto 64 fixed
 * control slots and rebuilds that mapping whenever the device collection changes. An assigner
 * function exposes one ADC input's gain, adding the gain offset on the way out and removing it on
 * the way in. The two controllers are created by MEF-exported processors and keep their bindings
 * current from collection events.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.IODevice;
using PRIRORA.RouterCard.GenericControl;
using PRIRORA.UtilsLib;

namespace RouterCard.GenericControl
{
    /// <summary>
    /// Keeps one clear-attention-LEDs control bound to the router card of the device at a fixed
    /// index, re-binding whenever the collection or that device's settings change.
    /// </summary>
    internal sealed class RackAttentionLedsController
        {

            /// <summary>
            /// The processor does not store the controller it creates; the event handlers it
            /// registers on the device collection hold references to it.
            /// </summary>
            [System.ComponentModel.Composition.Export(typeof (IControlsIndexedDevice))]
            private class IndexedDeviceProcessor : IControlsIndexedDevice
            {
                void IControlsIndexedDevice.ProcessDeviceIndexOnPort(PrimaryMadiPortDriver port,
                    DeviceCollection devices, int deviceIndex)
                {
                    new RackAttentionLedsController(port, devices, deviceIndex);
                }
            }

            /// <summary>
            /// The device is looked up by index on every access rather than cached, so a device
            /// replaced at the same index is picked up on the next update.
            /// </summary>
            private readonly DeviceCollection devices;
            private readonly int deviceIndex;

            private readonly PRIRORA.SolraLor.GenericControl.ParameterController<bool> clearAttentionLeds;

            /// <summary>
            /// Records whether the last successful attach granted Tx control.
            /// </summary>
            private bool hostIsMasterOfManagedDevice;

            /// <summary>
            /// Can be null; UpdateAttachment treats null as no device and detaches.
            /// </summary>
            private PRIRORA.IODevice.DeviceDriverBase Device
            {
                get
                {
                    return this.devices.GetDevice(this.deviceIndex);
                }
            }

            private bool HostIsMasterOfManagedDevice
            {
                get
                {
                    return this.hostIsMasterOfManagedDevice;
                }
                set
                {
                    this.hostIsMasterOfManagedDevice = value;
                }
            }

            public PRIRORA.SolraLor.Parameters.IControlsParameter<bool> ClearAttentionLeds
            {
                get
                {
                    return this.clearAttentionLeds;
                }
            }

            public RackAttentionLedsController(PRIRORA.BulkIO.MadiPortDriver port,
                DeviceCollection devices, int deviceIndex)
            {
                PRIRORA.NetworkTypes.AssignerRegularity regularity;
                int firstArgument, secondArgument;
                // The port's assigner arguments are passed to the parameter controller, so the
                // control is addressed relative to this port.
                port.GetAssignerFunctionArguments(out regularity, out firstArgument, out secondArgument);

                this.devices = devices;
                this.deviceIndex = deviceIndex;

                // The name is numbered from 1, so deviceIndex 0 gives "ClearRackAttentionLeds1".
                this.clearAttentionLeds
                    = new PRIRORA.IODevice.GenericControl.ClearAttentionLedsParameterController(
                        "ClearRackAttentionLeds" + (deviceIndex + 1), regularity, firstArgument, secondArgument);

                // Handlers are registered before the first UpdateAttachment, so a change arriving
                // after construction is still seen.
                this.devices.CollectionChanged += this.OnDevicesCollectionChanged;
                this.devices.SettingsChanged += this.OnDeviceSettingsChanged;

                this.UpdateAttachment();

                // The controller's underlying function is handed to the shared global clear-all
                // function as a BoolGenericFunction; the "as" cast yields null if it is of another
                // type.
                PRIRORA.IODevice.GenericControl.GlobalClearAllAttentionLedsFunction.Instance
                    .RegisterAttentionLedsClearingFunction(
                        ((PRIRORA.SolraLor.GenericControl.ParameterController)this.clearAttentionLeds)
                        .GenericFunction as PRIRORA.GenericFunctionLib.BoolGenericFunction);
            }

            private void OnDevicesCollectionChanged(object sender, System.EventArgs e)
            {
                this.UpdateAttachment();
            }

            /// <summary>
            /// Only settings events for this index that carry DeviceSettings trigger a re-attach,
            /// because HostHasTx in those settings decides the control level.
            /// </summary>
            private void OnDeviceSettingsChanged(object sender, PRIRORA.IODevice.SettingsEventArgs e)
            {
                if (e.DeviceIndex != this.deviceIndex)
                {
                    return;
                }

                if (e.Settings is PRIRORA.NetworkTypes.IODevice.DeviceSettings)
                {
                    this.UpdateAttachment();
                }
            }

            /// <summary>
            /// Attaches when the device exists, hosts a router card and that card is present; if
            /// any link in that chain is missing, it detaches from whatever parameter the control
            /// is currently bound to.
            /// </summary>
            private void UpdateAttachment()
            {
                PRIRORA.IODevice.DeviceDriverBase device = this.Device;
                if (device != null)
                {
                    PRIRORA.RouterCard.IHostsRouterCard routerCardHost = device as PRIRORA.RouterCard.IHostsRouterCard;
                    if (routerCardHost != null)
                    {
                        PRIRORA.RouterCard.Card041 routerCard = routerCardHost.RouterCard;
                        if (routerCard != null)
                        {
                            // Only a HostHasTx equal to true gives Tx control; any other value
                            // attaches with ControlLevel.None.
                            this.HostIsMasterOfManagedDevice = device.Settings.HostHasTx == true;

                            routerCard.AttentionClearAll.NetParameter.Attach(this.ClearAttentionLeds,
                                this.HostIsMasterOfManagedDevice
                                    ? PRIRORA.SolraLor.Permissions.ControlLevel.Tx
                                    : PRIRORA.SolraLor.Permissions.ControlLevel.None);
                            // Returning here skips the detach below, which is reached only when no
                            // router card could be found.
                            return;
                        }
                    }
                }

                // A null Parameter means the control is not attached, so there is nothing to
                // detach.
                PRIRORA.SolraLor.Parameters.Parameter parameter = this.ClearAttentionLeds.Parameter;
                if (parameter != null)
                {
                    parameter.Detach(this.ClearAttentionLeds);
                }
            }
        }

    /// <summary>
    /// Maps ADC inputs of router cards hosted on one DSP port onto a fixed table of control slots,
    /// rebuilding the whole mapping on every collection change.
    /// </summary>
    internal sealed class RouterCardAdcSlots
        {
            public const int PortsPerCard = 32;

            public const int CardsPerDsp = 2;

            /// <summary>
            /// Must equal PortsPerCard * CardsPerDsp (32 * 2), because slot indices are computed
            /// from the other two constants.
            /// </summary>
            public const int PortsPerDsp = 64;

            [System.ComponentModel.Composition.Export(typeof (IControlsMadiPorts))]
            private class MadiPortsProcessor : IControlsMadiPorts
            {
                /// <summary>
                /// Uses the port's own hosted device collection, so each port gets its own
                /// independent slot table.
                /// </summary>
                void IControlsMadiPorts.ProcessPort(PRIRORA.BulkIO.MainDspCorePrimaryMadiPortDriver port)
                {
                    new RouterCardAdcSlots(port,
                        port.DevicesHost.HostedDevices);
                }
            }

            private readonly PRIRORA.IODevice.DeviceCollection devices;

            /// <summary>
            /// Created once per port and never resized; array index i belongs to card i /
            /// PortsPerCard.
            /// </summary>
            private readonly AdcParametersControlSlot[] slots;

            private static AdcParametersControlSlot[] CreateSlots
                (PRIRORA.NetworkTypes.AssignerRegularity regularity, int firstArgument, int secondArgument)
            {
                // Port numbers run from 1 to 64, so the slot at array index 0 is created with port
                // 1.
                return Enumerable.Range(1, PortsPerDsp)
                    .Select(port => new AdcParametersControlSlot(regularity, firstArgument, secondArgument, port))
                    .ToArray();
            }

            public RouterCardAdcSlots(PRIRORA.BulkIO.MadiPortDriver port,
                PRIRORA.IODevice.DeviceCollection devices)
            {
                PRIRORA.NetworkTypes.AssignerRegularity regularity;
                int firstArgument, secondArgument;
                port.GetAssignerFunctionArguments(out regularity, out firstArgument, out secondArgument);

                this.slots = CreateSlots(regularity, firstArgument, secondArgument);
                this.devices = devices;
                this.devices.CollectionChanged += this.OnDevicesCollectionChanged;

                // Binds the devices already present when the table is built.
                this.AttachSlots();
            }

            private void OnDevicesCollectionChanged(object sender, System.EventArgs e)
            {
                this.AttachSlots();
            }

            /// <summary>
            /// Clears every slot first, so ADCs of removed or changed devices do not stay bound.
            /// Zip pairs each card's ADCs in order with its slots and stops at the shorter
            /// sequence. For example, a device at IndexOnHost 1 with 40 ADCs fills slots 32..63 and
            /// the last 8 ADCs stay unbound, while a device at index 2 or higher gets no slots. A
            /// device without a router card yields no ADCs.
            /// </summary>
            private void AttachSlots()
            {
                this.DetachSlots();

                foreach (var pair in from device in this.devices
                                     let functions = this.GetSlotsForCard(device.IndexOnHost)
                                     from adcSlot in GetAdcs(device as PRIRORA.RouterCard.IHostsRouterCard)
                                         .Zip(functions, (adc, slot) => new { adc, slot })
                                     select adcSlot)
                {
                    pair.slot.AttachAdc(pair.adc);
                }
            }

            private void DetachSlots()
            {
                foreach (var slot in this.slots)
                {
                    slot.DetachAdc();
                }
            }

            /// <summary>
            /// Card 0 gets slots 0..31 and card 1 gets slots 32..63; the selection is lazy and is
            /// evaluated while AttachSlots enumerates.
            /// </summary>
            private IEnumerable<AdcParametersControlSlot> GetSlotsForCard(int cardIndex)
            {
                if (cardIndex >= CardsPerDsp)
                {
                    return Enumerable.Empty<AdcParametersControlSlot>();
                }

                return Enumerable.Range(cardIndex * PortsPerCard, PortsPerCard)
                    .Select(index => this.slots[index]);
            }

            /// <summary>
            /// Flattens the ADC inputs of every IO card hosted on the router card, in card order. A
            /// missing host, router card or card array gives an empty sequence, and card ADC
            /// collections are passed through WhereNotNull before they are flattened.
            /// </summary>
            public static IEnumerable<PRIRORA.IOCard.Adc.CardInput> GetAdcs(
                PRIRORA.RouterCard.IHostsRouterCard routerCardHost)
            {
                if (routerCardHost == null)
                {
                    return Enumerable.Empty<PRIRORA.IOCard.Adc.CardInput>();
                }

                PRIRORA.RouterCard.Card041 routerCard = routerCardHost.RouterCard;
                if (routerCard == null)
                {
                    return Enumerable.Empty<PRIRORA.IOCard.Adc.CardInput>();
                }

                PRIRORA.IOCard.CardDriver[] ioCards = routerCard.HostedIOCards;
                if (ioCards == null)
                {
                    return Enumerable.Empty<PRIRORA.IOCard.Adc.CardInput>();
                }

                return ioCards
                    .Select<PRIRORA.IOCard.CardDriver, IEnumerable<PRIRORA.IOCard.Adc.CardInput>>(card => card.Adcs)
                    .WhereNotNull()
                    .SelectMany(adcs => adcs);
            }
        }

    /// <summary>
    /// Presents one ADC input's gain to the assigner as a real value that includes the gain offset,
    /// and keeps its range, display and validity in step with the ADC's parameters.
    /// </summary>
    internal sealed class AdcGainAssignerFunction : PRIRORA.AssignerLib.AssignerFunction
        {
            private static readonly PRIRORA.Severity.SeverityTraceSource Log = new PRIRORA.Severity.SeverityTraceSource("BulkIO.GenericControl.AdcGainAssignerFunction");

            /// <summary>
            /// Shared initial value of 0.0 that is displayed before any ADC is assigned.
            /// </summary>
            private static readonly PRIRORA.NetworkTypes.RealValueEventArgs InitialValue
                = new PRIRORA.NetworkTypes.RealValueEventArgs(0.0);

            /// <summary>
            /// The default minimum and maximum give the range 0.0..0.1 that is prepared while no
            /// ADC is assigned.
            /// </summary>
            private const double DefaultMinimum = 0.0;

            private const double DefaultMaximum = 0.1;

            private static readonly string[] Legends = new[] { "Gain" };

            private PRIRORA.IOCard.Adc.CardInput adc;

            /// <summary>
            /// The setter moves the three event subscriptions from the old input to the new one,
            /// then refreshes the range, the display and the validity in that order. The object
            /// casts force a reference comparison, so assigning the same input again returns early
            /// and does not subscribe twice.
            /// </summary>
            public PRIRORA.IOCard.Adc.CardInput Adc
            {
                get
                {
                    return this.adc;
                }
                set
                {
                    if ((object)this.adc == (object)value)
                    {
                        return;
                    }

                    if (this.adc != null)
                    {
                        this.adc.GainParameter.ValueUpdated -= this.OnGainValueUpdated;
                        this.adc.GainParameter.RangeChanged -= this.OnGainRangeChanged;
                        this.adc.GainOffsetParameter.ValueUpdated -= this.OnGainOffsetValueUpdated;
                    }

                    this.adc = value;

                    if (this.adc != null)
                    {
                        this.adc.GainParameter.ValueUpdated += this.OnGainValueUpdated;
                        this.adc.GainParameter.RangeChanged += this.OnGainRangeChanged;
                        this.adc.GainOffsetParameter.ValueUpdated += this.OnGainOffsetValueUpdated;
                    }

                    base.PrepareAgainNoDisplay();
                    this.UpdateDisplays();
                    this.UpdateValidity();
                }
            }

            private PRIRORA.IOCard.Adc.GainParameter GainParameter
            {
                get
                {
                    PRIRORA.IOCard.Adc.CardInput input = this.adc;
                    if (input == null)
                    {
                        return null;
                    }
                    return input.GainParameter;
                }
            }

            /// <summary>
            /// Adds the offset to the gain, so a gain of 20 with an offset of -6 displays 14; with
            /// no ADC it shows 0.0.
            /// </summary>
            private double DisplayedGain
            {
                get
                {
                    PRIRORA.IOCard.Adc.CardInput input = this.adc;
                    if (input != null)
                    {
                        return input.GainParameter.FormattedValue + input.GainOffsetParameter.FormattedValue;
                    }
                    return 0.0;
                }
            }

            /// <summary>
            /// The limits are shifted by the same offset as the displayed value; limits of 0..60 dB
            /// with an offset of 6 give a range of 6..66.
            /// </summary>
            private double MinimumGain
            {
                get
                {
                    PRIRORA.IOCard.Adc.CardInput input = this.adc;
                    if (input != null)
                    {
                        return input.GainParameter.LowerLimitDecibels + input.GainOffsetParameter.FormattedValue;
                    }
                    return DefaultMinimum;
                }
            }

            private double MaximumGain
            {
                get
                {
                    PRIRORA.IOCard.Adc.CardInput input = this.adc;
                    if (input != null)
                    {
                        return input.GainParameter.UpperLimitDecibels + input.GainOffsetParameter.FormattedValue;
                    }
                    return DefaultMaximum;
                }
            }

            private double GainOffset
            {
                get
                {
                    PRIRORA.IOCard.Adc.CardInput input = this.adc;
                    if (input != null)
                    {
                        return input.GainOffsetParameter.FormattedValue;
                    }
                    return 0.0;
                }
            }

            /// <summary>
            /// Input is an error when no ADC is assigned or the host cannot set the gain, so
            /// control moves are flagged when they could not take effect.
            /// </summary>
            private PRIRORA.NetworkTypes.InputValidity CurrentInputValidity
            {
                get
                {
                    PRIRORA.IOCard.Adc.CardInput input = this.Adc;
                    if (input == null)
                    {
                        return PRIRORA.NetworkTypes.InputValidity.Error;
                    }
                    if (!input.GainParameter.CanSetValueInHost)
                    {
                        return PRIRORA.NetworkTypes.InputValidity.Error;
                    }
                    return PRIRORA.NetworkTypes.InputValidity.Valid;
                }
            }

            /// <summary>
            /// Output validity depends only on whether an ADC is assigned.
            /// </summary>
            private PRIRORA.NetworkTypes.OutputValidity CurrentOutputValidity
            {
                get
                {
                    if (this.Adc == null)
                    {
                        return PRIRORA.NetworkTypes.OutputValidity.Error;
                    }
                    return PRIRORA.NetworkTypes.OutputValidity.Valid;
                }
            }

            public AdcGainAssignerFunction(PRIRORA.NetworkTypes.FunctionId functionId) : base(functionId,
                PRIRORA.NetworkTypes.DisplayAs.String, AdcGainAssignerFunction.InitialValue,
                PRIRORA.NetworkTypes.InputValidity.Valid, PRIRORA.NetworkTypes.OutputValidity.Valid,
                PRIRORA.NetworkTypes.DisplayUnits.Dimensionless, PRIRORA.NetworkTypes.LedColourType.Red, true)
            {
                // Adds the single "Gain" legend.
                base.AddLegends(AdcGainAssignerFunction.Legends);
            }

            /// <summary>
            /// A gain value change leaves the range as it is, so only the display is refreshed.
            /// </summary>
            private void OnGainValueUpdated(object sender, PRIRORA.SolraLor.ParameterValueEventArgs<double> e)
            {
                this.UpdateDisplays();
            }

            /// <summary>
            /// Range and offset changes both move the prepared minimum and maximum, so they
            /// re-prepare before refreshing the display.
            /// </summary>
            private void OnGainRangeChanged(object sender, System.EventArgs e)
            {
                base.PrepareAgainNoDisplay();
                this.UpdateDisplays();
            }

            private void OnGainOffsetValueUpdated(object sender, PRIRORA.SolraLor.ParameterValueEventArgs<double> e)
            {
                base.PrepareAgainNoDisplay();
                this.UpdateDisplays();
            }

            private void UpdateDisplays()
            {
                this.SendToDisplays(new PRIRORA.NetworkTypes.RealValueEventArgs(this.DisplayedGain));
            }

            /// <summary>
            /// A real value has the offset removed before it is requested, so a displayed 14 with
            /// an offset of -6 requests a gain of 20. With no ADC the value is dropped. Touch
            /// events are ignored without logging; any other event type is logged as an error.
            /// </summary>
            protected override void Input(PRIRORA.NetworkTypes.ValueEventArgs e)
            {
                PRIRORA.NetworkTypes.RealValueEventArgs realValue = e as PRIRORA.NetworkTypes.RealValueEventArgs;
                if (realValue != null)
                {
                    PRIRORA.IOCard.Adc.GainParameter gainParameter = this.GainParameter;
                    if (gainParameter == null)
                    {
                        return;
                    }
                    double gain = this.RemoveOffset(realValue.RealValue);
                    gainParameter.RequestSet(gain);
                    return;
                }

                if (!(e is PRIRORA.NetworkTypes.TouchValueEventArgs))
                {
                    AdcGainAssignerFunction.Log.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Unexpected event args: " + e);
                }
            }

            private double RemoveOffset(double value)
            {
                return value - this.GainOffset;
            }

            /// <summary>
            /// Creates RealPrepareEventArgs when none exists, so that the base collation and the
            /// cast below operate on the real-valued type. Scaled and travel ranges get the same
            /// limits; with no ADC they are 0.0 and 0.1.
            /// </summary>
            protected override void CollatePrepareData()
            {
                if (base.PrepareData == null)
                {
                    base.PrepareData = new PRIRORA.NetworkTypes.RealPrepareEventArgs();
                }

                base.CollatePrepareData();
                PRIRORA.NetworkTypes.RealPrepareEventArgs prepareData
                    = base.PrepareData as PRIRORA.NetworkTypes.RealPrepareEventArgs;
                if (prepareData == null)
                {
                    AdcGainAssignerFunction.Log.TraceEvent
                        (System.Diagnostics.TraceEventType.Error, 0, "Unexpected prepare event args {0}", this);
                    return;
                }
                double minimum = this.MinimumGain;
                prepareData.ScaledMin = minimum;
                prepareData.TravelMin = minimum;
                double maximum = this.MaximumGain;
                prepareData.ScaledMax = maximum;
                prepareData.TravelMax = maximum;
            }

            /// <summary>
            /// Called from the Adc setter after every change of input, so validity follows the
            /// input's presence and whether the host can set its gain.
            /// </summary>
            private void UpdateValidity()
            {
                base.SetInputValidity(this.CurrentInputValidity, true);
                base.SetOutputValidity(this.CurrentOutputValidity, true);
            }
        }
}
