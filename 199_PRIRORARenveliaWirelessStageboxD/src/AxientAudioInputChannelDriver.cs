/*
 * Models one wireless receiver input channel as a set of device parameters, most of them serial
 * parameters whose command strings start with the channel number. BuildRange creates consecutively
 * numbered channels that share one serial connection host. BuildParameters creates the name, gain,
 * mute, RF and battery parameters, hands that host to each serial one and attaches them all.
 * UpdateFromMeterData then turns meter readings into an RF bar count. BuildParameters must run
 * first, because it sets the RF fields that the meter update reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.Severity;
using PRIRORA.SolraLor;
using PRIRORA.IODevice;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.UtilsLib;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.IODevice.Parameter;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.SolraLor.Domains;

namespace PRIRORA.RenveliaWirelessStagebox.Driver
{
    /// <summary>
    /// IO Driver class representing one audio input channel.
    /// </summary>
    public class AxientAudioInputChannelDriver : AudioInputChannel
    {
        static private readonly SeverityTraceSource        trace              = new SeverityTraceSource("RenveliaWirelessStagebox.Driver.AxientAudioInputChannelDriver");

        /// <summary>
        /// Shared by every channel from the same BuildRange call; BuildParameters hands it to each
        /// serial parameter.
        /// </summary>
        private readonly IHostsSerialConnection            serialConnectionHost;
        /// <summary>
        /// The only RF parameter that is not serial: it is filled by UpdateFromMeterData rather
        /// than by the connection.
        /// </summary>
        private IntDeviceParameter                         rfLevelBarsParam;
        private IntSerialDeviceParameter                   rfLevelParam;
        private IntSerialDeviceParameter                   batteryBarsParam;
        private StringDeviceParameter                      deviceName;
        private StringDeviceParameter                      name;

        public AxientAudioInputChannelDriver(Slot slot, int number, IHostsSerialConnection serialConnectionHost)
            : base(new AudioChannelDomainsBuilder(slot, number, 1, IoStyle.Input))
        {
            this.serialConnectionHost = serialConnectionHost;
        }

        public static AxientAudioInputChannelDriver[] BuildRange(Slot slot, ushort firstIONumber, ushort count, IHostsSerialConnection serialConnectionHost)
        {
            PriroraAssert.Assert(slot != null, "slot != null");

            // Channel numbers run from firstIONumber upward, so first 1 and count 4 give channels
            // 1, 2, 3 and 4; count 0 gives an empty array.
            var returnValue = Enumerable.Range(firstIONumber, count).Select(c => new AxientAudioInputChannelDriver(slot, c, serialConnectionHost)).ToArray();
            PriroraAssert.Assert(returnValue.Length == count, "returnValue.Length == count");
            PriroraAssert.Assert(PriroraAssert.ForAll(returnValue, c => c != null), "One or more result entries are null.");

            return returnValue;
        }

        public IHostsSerialConnection SerialConnectionHost => serialConnectionHost;

        protected override string ParameterNamePrefix => "RenveliaWirelessStagebox.AudioInput.";


        public override SeverityTraceSource Trace => trace;

        public override void BuildParameters(LocalOwnershipStateDeviceParameter localOwnershipParameter)
        {
            var parameters = new List<DeviceParameter>();

            var defaultName = new StringDeviceParameter(this.BuildDeviceParameterContext("DefaultName"));
            parameters.Add(defaultName);

            var name = new StringDeviceParameter(this.BuildDeviceParameterContext("Name"));
            parameters.Add(name);
            // Name is read-only here, while DefaultName stays writable so the default name can be
            // refreshed from code.
            name.UpdateReadOnly(this, true);

            deviceName = defaultName;
            this.name = name;

            // Gain is limited to the range 0 to 60 dB and is included in snapshots, as mute is
            // below.
            var gain = new GainSerialDeviceParameter(this.BuildDeviceParameterContext("MicGain"), $"{Number} AUDIO_GAIN", new DecibelRange() { LowerLimitDecibels = 0d, UpperLimitDecibels = 60d }, 18f);
            parameters.Add(gain);
            gain.Colour = LedColourType.Green;
            gain.IsSnapshottable = true;

            // Mute is sent and read over the serial link as the strings on and off.
            var mute = new BoolSerialDeviceParameter(this.BuildDeviceParameterContext("Mute"), $"{Number} AUDIO_MUTE", "on", "off");
            parameters.Add(mute);
            mute.Colour = LedColourType.Red;
            mute.IsSnapshottable = true;

            rfLevelParam = new IntSerialDeviceParameter(this.BuildDeviceParameterContext("RFPowerLevel"), $"{Number} TX_POWER_LEVEL");
            rfLevelParam.UpdateReadOnly(this, true);
            parameters.Add(rfLevelParam);

            var batteryPercentParam = new IntSerialDeviceParameter(this.BuildDeviceParameterContext("BatteryStatus"), $"{Number} TX_BATT_CHARGE_PERCENT");
            batteryPercentParam.UpdateReadOnly(this, true);
            parameters.Add(batteryPercentParam);

            // Starts at RfPower.Minimum and disabled, and stays disabled until the first meter
            // update that holds an rfLeds value enables it.
            rfLevelBarsParam = new IntDeviceParameter(this.BuildDeviceParameterContext("RFPowerBars"), RfPower.IntegerSet, RfPower.Minimum);
            rfLevelBarsParam.UpdateReadOnly(this, true);
            rfLevelBarsParam.IsEnabled = false;
            parameters.Add(rfLevelBarsParam);

            batteryBarsParam = new IntSerialDeviceParameter(this.BuildDeviceParameterContext("BatteryBars"), $"{Number} TX_BATT_BARS");
            batteryBarsParam.UpdateReadOnly(this, true);
            parameters.Add(batteryBarsParam);

            // Only parameters that implement ISerialDeviceParameter are registered with the shared
            // connection host.
            parameters.OfType<ISerialDeviceParameter>().ForEach(RegisterSerialConnectionHost);

            parameters.ConfigureStatePropagationPolicy();

            AttachParameters(parameters.ToArray());

            // By this point deviceName and name are set, so DefaultNameParameter and NameParameter
            // return the new parameters.
            RefreshDefaultName();

            base.BuildParameters(localOwnershipParameter);
        }

        /// <summary>
        /// Takes the highest value among all keys that start with "rfLeds", skipping null values;
        /// int.Parse throws on text that is not a number. If no such value is found, nothing is
        /// changed.
        /// </summary>
        public void UpdateFromMeterData(Dictionary<string, string> meterData)
        {
            int? rfLevel = null;

            foreach (var key in meterData.Keys.Where(k => k.StartsWith("rfLeds")))
            {
                var value = meterData[key];
                if (value != null)
                {
                    var newLevel = int.Parse(value);
                    if(!rfLevel.HasValue || newLevel > rfLevel.Value) {
                        rfLevel = newLevel;
                    }
                }
            }

            if (rfLevel.HasValue)
            {
                // Each bar needs double the previous threshold: 20 is at least 16 but below 32, so
                // it gives 5 bars; 32 or more gives 6, and 0 or a negative value gives 0.
                var level = 0;
                if (rfLevel.Value >= 32)
                {
                    level = 6;
                }
                else if (rfLevel.Value >= 16)
                {
                    level = 5;
                }
                else if (rfLevel.Value >= 8)
                {
                    level = 4;
                }
                else if (rfLevel.Value >= 4)
                {
                    level = 3;
                }
                else if (rfLevel.Value >= 2)
                {
                    level = 2;
                }
                else if (rfLevel.Value >= 1)
                {
                    level = 1;
                }
                // When the RF power level parameter reads 255, Unknown is shown in place of the
                // computed bars.
                rfLevelBarsParam.ProcessNativeValue(rfLevelParam.FormattedValue == 255 ? RfPower.Unknown : level);
                rfLevelBarsParam.IsEnabled = true;
            }
        }

        public override StringDeviceParameter DefaultNameParameter => deviceName;

        public override StringDeviceParameter NameParameter => name;

        private void RegisterSerialConnectionHost(ISerialDeviceParameter param)
        {
            param.RegisterSerialConnectionHost(SerialConnectionHost);
        }
    }
}
