/*
 * Base driver for a receiver reached over a serial text protocol; it supplies the channel builder,
 * its own connection parameters and the handling of metering messages. The connection address and
 * status parameters are created in BuildDeviceParameters and attached later in
 * AttachDeviceParameters, so those two calls must run in that order. When the connection comes up,
 * metering is switched on. Each incoming SAMPLE message is then split into tokens and routed to
 * the matching input channel, and every other message goes to the base class.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using PRIRORA.IODevice.Parameter;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.IODevice;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RenveliaWirelessStagebox.Driver.Construction;
using PRIRORA.UtilsLib;


namespace PRIRORA.RenveliaWirelessStagebox.Driver
{
    public abstract class ULXD_DeviceDriver : DeviceDriver
    {
        protected ULXD_DeviceDriver(IHostsDevices host, ushort indexOnHost)
            : base(host, indexOnHost)
        {
        }

        protected override AudioDeviceIOBuilder GetAudioDeviceIOBuilder()
        {
            // The driver itself acts as the serial connection host for every channel.
            return new ULXD_AudioDeviceIOBuilder(this);
        }

        private StringDeviceParameter connectionAddressParameter;
        private BoolDeviceParameter connectionStatusParameter;

        /// <summary>
        /// Set by BuildDeviceParameters; if AttachDeviceParameters ran first, it would fail on a
        /// null list.
        /// </summary>
        protected List<DeviceParameter> m_parameters;

        protected override void BuildDeviceParameters()
        {
            var parameters = new List<DeviceParameter>();

            this.connectionAddressParameter = new StringDeviceParameter(this.BuildDeviceParameterContext("ConnectionAddress"));
            parameters.Add(this.connectionAddressParameter);

            this.connectionStatusParameter = new SwitchDeviceParameter(this.BuildDeviceParameterContext("ConnectionStatus"), false);
            parameters.Add(this.connectionStatusParameter);

            this.m_parameters = parameters;
            this.m_parameters.ConfigureStatePropagationPolicy();

            base.BuildDeviceParameters();

        }

        protected override void AttachDeviceParameters(Host netHost)
        {
            base.AttachDeviceParameters(netHost);

            foreach (var parameter in this.m_parameters.WhereNotNull())
            {
                this.AttachParameter(parameter);
            }
        }

        protected override StringDeviceParameter GetConnectionAddressParameter()
        {
            return this.connectionAddressParameter;
        }

        protected override BoolDeviceParameter GetConnectionStatusParameter()
        {
            return this.connectionStatusParameter;
        }

        private void StartMetering()
        {
            // Sets METER_RATE to 1000; HandleConnectionStateChanged sends this on each connect.
            this.SendSetMessage("0 METER_RATE", "1000");
        }

        private void StopMetering()
        {
            this.SendSetMessage("0 METER_RATE", "0");
        }

        protected override void HandleConnectionStateChanged(bool isConnected)
        {
            if (isConnected)
            {
                // Metering starts before the base class handles the new state, and nothing is sent
                // on disconnect.
                this.StartMetering();
            }

            base.HandleConnectionStateChanged(isConnected);
        }

        protected override bool ParseAndProcessMessage(string message)
        {

            // Tokens are runs with no whitespace or braces, or one brace group taken from the
            // first { to the last }, so "SAMPLE 2 a b 100 c" gives six tokens, with the channel at
            // index 1 and the RF level at index 4.
            var matches = Regex.Matches(message, "[^\\s{}]+|\\{.*\\}");
            if (matches.Count > 0 && matches[0].Value.Equals("SAMPLE"))
            {
                bool ok = true;
                Dictionary<string, string> activeKeywords = new Dictionary<string, string>();
                // Records token i under key when it is present and otherwise traces an error; it
                // returns false instead of throwing, so all three keys are tried and each missing
                // one is logged.
                Func<int, string, bool> addKeyword = (i, key) =>
                {
                    if (matches.Count > i)
                    {
                        activeKeywords.Add(key, matches[i].Value);
                        return true;
                    }
                    else
                    {
                        this.Trace.TraceEvent(TraceEventType.Error, 0, $"ParseAndProcessMessage: Invalid index ({i}) for key ('{key}') in metering message [{message}]");
                        return false;
                    }
                };
                ushort audioIndex;
                // Index 1 must hold a ushort channel number; if it doesn't, the message is
                // rejected and is not passed to the base class.
                if (matches.Count <= 1 || !ushort.TryParse(matches[1].Value, out audioIndex))
                {
                    this.Trace.TraceEvent(TraceEventType.Error, 0, $"ParseAndProcessMessage: Malformed metering message [{message}]");
                    return false;
                }
                // Antenna Status
                ok &= addKeyword(3, "antennaStatus");
                // RF Level
                ok &= addKeyword(4, "rfLevel");
                // Audio Level
                ok &= addKeyword(5, "audioLevel");

                // Channel numbers in the message start at 1 while inputs are indexed from 0, so
                // channel 2 updates input 1; an input that is not a ULXD channel yields null and
                // is skipped.
                if (ok)
                {
                    (this.GetDeviceIOCollection(SubHostId.Audio).GetInput((ushort)(audioIndex - 1)) as ULXD_AudioInputChannelDriver)?.UpdateFromMeterData(activeKeywords);
                }
                return ok;
            }

            return base.ParseAndProcessMessage(message);
        }

    }
}
