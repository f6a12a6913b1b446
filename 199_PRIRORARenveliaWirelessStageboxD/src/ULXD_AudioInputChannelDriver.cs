/*
 * Models one receiver input channel as a set of device parameters: the names, a gain and a mute
 * that can be set, and read-only RF, battery and power-bar readings. Most of these are serial
 * parameters bound to a per-channel command string, and they share the channel's serial connection
 * host. BuildParameters must run before UpdateFromMeterData, which the device driver calls with
 * each parsed SAMPLE message to turn the raw RF level into a bar count.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Collections.Generic;
using PRIRORA.IODevice.Parameter;
using PRIRORA.NetworkTypes;
using RoutingAssignerArgs = PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;


namespace PRIRORA.RenveliaWirelessStagebox.Driver
{
    public class ULXD_AudioInputChannelDriver : AudioInputChannel
    {
        private readonly IHostsSerialConnection serialConnectionHost;

        /// <summary>
        /// Filled only from meter samples, not over serial, and disabled until the first sample
        /// with an RF level arrives.
        /// </summary>
        private IntDeviceParameter rfPowerParameter;
        /// <summary>
        /// Holds the channel's TX_RF_PWR value; UpdateFromMeterData reads its formatted value to
        /// decide whether the RF reading is unknown.
        /// </summary>
        private StringSerialDeviceParameter rfPowerLevelParameter;
        private IntSerialDeviceParameter batteryBarsParameter;
        private StringDeviceParameter defaultNameParameter;
        private StringDeviceParameter nameParameter;

        public ULXD_AudioInputChannelDriver(Slot slot, int number, IHostsSerialConnection serialConnectionHost)
            : base(new AudioChannelDomainsBuilder(slot, number, 1, RoutingAssignerArgs.IoStyle.Input))
        {
            this.serialConnectionHost = serialConnectionHost;
        }

        private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("RenveliaWirelessStagebox.Driver.ULXD_AudioInputChannelDriver");

        /// <summary>
        /// Creates count consecutive channels starting at firstIONumber, all sharing one slot and
        /// one host; with firstIONumber 1 and count 3, the channels are numbered 1, 2 and 3.
        /// </summary>
        public static ULXD_AudioInputChannelDriver[] BuildRange(Slot slot, ushort firstIONumber, ushort count, IHostsSerialConnection serialConnectionHost)
        {
            PriroraAssert.Assert(slot != null, "slot != null");

            var returnValue = Enumerable.Range(firstIONumber, count).Select(v => new ULXD_AudioInputChannelDriver(slot, v, serialConnectionHost)).ToArray();

            PriroraAssert.Assert(returnValue.Length == count, "returnValue.Length == count");
            PriroraAssert.Assert(PriroraAssert.ForAll(returnValue, v => v != null), "One or more result entries are null.");

            return returnValue;
        }

        public IHostsSerialConnection SerialConnectionHost { get { return serialConnectionHost; } }

        protected override string ParameterNamePrefix { get { return "RenveliaWirelessStagebox.AudioInput."; } }

        public override SeverityTraceSource Trace { get { return TraceSource; } }

        public override void BuildParameters(LocalOwnershipStateDeviceParameter localOwnershipParameter)
        {
            // Order matters here: the name fields are set before RefreshDefaultName, every serial
            // parameter gets the host before AttachParameters, and the base class runs last, once
            // all parameters exist.
            var parameters = new List<DeviceParameter>();

            var defaultNameParameter = new StringDeviceParameter(this.BuildDeviceParameterContext("DefaultName"));
            parameters.Add(defaultNameParameter);

            var nameParameter = new StringDeviceParameter(this.BuildDeviceParameterContext("Name"));
            parameters.Add(nameParameter);
            // The name is shown but can't be edited through this parameter.
            nameParameter.UpdateReadOnly(this, true);

            this.defaultNameParameter = defaultNameParameter;
            this.nameParameter = nameParameter;

            // Each serial command is prefixed with the channel number, so channel 2 uses "2
            // AUDIO_GAIN"; the gain is limited to a range of 0 to 60 dB.
            var gainParameter = new GainSerialDeviceParameter(this.BuildDeviceParameterContext("MicGain"),
                string.Format("{0} AUDIO_GAIN", this.Number),
                new DecibelRange { LowerLimitDecibels = 0.0, UpperLimitDecibels = 60.0 },
                18f);
            parameters.Add(gainParameter);

            gainParameter.Colour = LedColourType.Green;
            gainParameter.IsSnapshottable = true;

            // The strings "on" and "off" map to the true and false states of the mute.
            var muteParameter = new BoolSerialDeviceParameter(this.BuildDeviceParameterContext("Mute"),
                string.Format("{0} AUDIO_MUTE", this.Number), "on", "off");
            parameters.Add(muteParameter);

            muteParameter.Colour = LedColourType.Red;
            muteParameter.IsSnapshottable = true;

            this.rfPowerLevelParameter = new StringSerialDeviceParameter(this.BuildDeviceParameterContext("RFPowerLevel"),
                string.Format("{0} TX_RF_PWR", this.Number));
            this.rfPowerLevelParameter.UpdateReadOnly(this, true);
            parameters.Add(this.rfPowerLevelParameter);

            var bitRateParameter = new IntSerialDeviceParameter(this.BuildDeviceParameterContext("BatteryStatus"),
                string.Format("{0} BATT_CHARGE", this.Number));
            bitRateParameter.UpdateReadOnly(this, true);
            parameters.Add(bitRateParameter);

            this.rfPowerParameter = new IntDeviceParameter(this.BuildDeviceParameterContext("RFPowerBars"), RfPower.IntegerSet, RfPower.Minimum);
            this.rfPowerParameter.UpdateReadOnly(this, true);
            this.rfPowerParameter.IsEnabled = false;
            parameters.Add(this.rfPowerParameter);

            this.batteryBarsParameter = new IntSerialDeviceParameter(this.BuildDeviceParameterContext("BatteryBars"),
                string.Format("{0} BATT_BARS", this.Number));
            this.batteryBarsParameter.UpdateReadOnly(this, true);
            parameters.Add(this.batteryBarsParameter);

            // Only serial parameters are given the host; the power-bar and name parameters are
            // plain device parameters and are skipped.
            parameters
                .OfType<ISerialDeviceParameter>()
                .ForEach(RegisterSerialConnectionHost);


            parameters.ConfigureStatePropagationPolicy();

            this.AttachParameters(parameters.ToArray());
            this.RefreshDefaultName();
            base.BuildParameters(localOwnershipParameter);
        }

        public void UpdateFromMeterData(Dictionary<string, string> meterData)
        {
            // The indexer throws if the key is absent; the driver calls this method only after it
            // has added rfLevel, so on that path the key is present.
            var rfStr = meterData["rfLevel"];
            if (rfStr != null)
            {
                // The raw level is divided by 19.1666... and rounded up, so a reading of 100 gives
                // 5.22 and then 6 bars, and a reading of 0 gives 0; the text must parse as an
                // integer.
                int rfLvl = System.Convert.ToInt32(Math.Ceiling(int.Parse(rfStr) / 19.16666666666666666666666666666));
                // If the TX_RF_PWR parameter has no value yet or reports "UNKN", RfPower.Unknown
                // is shown instead of the computed bar count.
                this.rfPowerParameter.ProcessNativeValue(this.rfPowerLevelParameter?.FormattedValue == null || this.rfPowerLevelParameter.FormattedValue.Equals("UNKN") ? RfPower.Unknown : rfLvl);
                this.rfPowerParameter.IsEnabled = true;
            }
        }

        public override StringDeviceParameter DefaultNameParameter { get { return this.defaultNameParameter; } }
        public override StringDeviceParameter NameParameter { get { return this.nameParameter; } }

        private void RegisterSerialConnectionHost(ISerialDeviceParameter serialDeviceParameter)
        {
            serialDeviceParameter.RegisterSerialConnectionHost(this.SerialConnectionHost);
        }
    }
}
