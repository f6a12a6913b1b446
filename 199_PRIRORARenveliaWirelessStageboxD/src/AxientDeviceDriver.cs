/*
 * Driver base for the Axient receivers. It adds connection address and status parameters, requests
 * metering once connected, and parses SAMPLE metering messages into a key/value map for the
 * matching audio input channel. BuildDeviceParameters must run before AttachDeviceParameters,
 * because the latter walks the m_parameters list the former fills, and the two connection getters
 * return fields set there. Messages not starting with SAMPLE fall through to the base parser.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text.RegularExpressions;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RenveliaWirelessStagebox.Driver.Construction;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.UtilsLib;

namespace PRIRORA.RenveliaWirelessStagebox.Driver
{
    /// <summary>Common base class for the Renvelia Axient device drivers.</summary>
    public abstract class AxientDeviceDriver : DeviceDriver
    {
        /// <summary>The connection address parameter.</summary>
        private StringDeviceParameter _connectionAddress;

        /// <summary>The connection status parameter.</summary>
        private BoolDeviceParameter _connectionStatus;

        /// <summary>The device parameters.</summary>
        protected List<DeviceParameter> m_parameters;

        /// <summary>Constructor.</summary>
        ///
        /// <param name="host">      The host.</param>
        /// <param name="indexOnHost">Zero-based index of the on host.</param>
        protected AxientDeviceDriver(IHostsDevices host, ushort indexOnHost) : base(host, indexOnHost) {}

        /// <summary>Gets the audio device i/o builder.</summary>
        ///
        /// <returns>The audio device i/o builder.</returns>
        protected override AudioDeviceIOBuilder GetAudioDeviceIOBuilder()
        {
            return new AxientAudioDeviceIOBuilder(this);
        }

        /// <summary>Builds device parameters.</summary>
        protected override void BuildDeviceParameters()
        {
            var parameters = new List<DeviceParameter>();

            // The shown DeviceDriver.HandleBuiltAndRegisteredIO asserts this parameter exists and
            // reruns connection handling on each of its value updates, so it must be created here.
            _connectionAddress = new StringDeviceParameter(this.BuildDeviceParameterContext("ConnectionAddress"));
            parameters.Add(_connectionAddress);

            // Created as a switch with false passed in; the shown DeviceDriver sets it to the live
            // state on every connection change.
            _connectionStatus = new SwitchDeviceParameter(this.BuildDeviceParameterContext("ConnectionStatus"), false);
            parameters.Add(_connectionStatus);

            m_parameters = parameters;
            m_parameters.ConfigureStatePropagationPolicy();

            base.BuildDeviceParameters();
        }

        /// <summary>Attaches the device parameters.</summary>
        ///
        /// <param name="netHost">The net host.</param>
        protected override void AttachDeviceParameters(Host netHost)
        {
            base.AttachDeviceParameters(netHost);

            // Null entries are skipped; the list must already have been filled by
            // BuildDeviceParameters.
            foreach (var parameter in m_parameters.WhereNotNull())
            {
                AttachParameter(parameter);
            }
        }

        /// <summary>Gets the connection address parameter.</summary>
        ///
        /// <returns>The connection address parameter.</returns>
        protected override StringDeviceParameter GetConnectionAddressParameter()
        {
            return _connectionAddress;
        }

        /// <summary>Gets the connection status parameter.</summary>
        ///
        /// <returns>The connection status parameter.</returns>
        protected override BoolDeviceParameter GetConnectionStatusParameter()
        {
            return _connectionStatus;
        }

        /// <summary>Asks the device to send metering data.</summary>
        private void EnableMetering()
        {
            // EnableMetering and DisableMetering send the same key; only the value differs, 1000
            // here and 0 there.
            SendSetMessage("0 METER_RATE", "1000");
        }

        /// <summary>Asks the device to stop sending metering data.</summary>
        private void DisableMetering()
        {
            SendSetMessage("0 METER_RATE", "0");
        }

        /// <summary>Handles a connection state changed event.</summary>
        ///
        /// <param name="isConnected">true if is connected.</param>
        protected override void HandleConnectionStateChanged(bool isConnected)
        {
            // Metering is requested before the base call, which in the shown DeviceDriver updates
            // the connection status parameter.
            if (isConnected)
            {
                EnableMetering();
            }

            base.HandleConnectionStateChanged(isConnected);
        }

        /// <summary>Parses and processes a message received from the device.</summary>
        ///
        /// <param name="message">The message.</param>
        ///
        /// <returns>true if the message was processed, false if not.</returns>
        protected override bool ParseAndProcessMessage(string message)
        {
            // A token is a run without whitespace or braces, or one span from the first { to the
            // last }, so a braced group stays one token even with spaces inside.
            var tokens = Regex.Matches(message, @"[^\s{}]+|\{.*\}");

            if (tokens.Count > 0 && tokens[0].Value.Equals("SAMPLE"))
            {
                bool isValid = true;
                var meterData = new Dictionary<string, string>();

                // Copies the token at index under key, or logs and returns false when the message
                // is too short; keys are built to be distinct, so Add does not collide.
                Func<int, string, bool> addMeterValue = (index, key) =>
                {
                    if (tokens.Count > index)
                    {
                        meterData.Add(key, tokens[index].Value);
                        return true;
                    }

                    Trace.TraceEvent(TraceEventType.Error, 0,
                                     $"ParseAndProcessMessage: Invalid index ({index}) for key ('{key}') in metering message [{message}]");
                    return false;
                };

                // For "SAMPLE 2 x q l p r", channel is 2 and token 2 is never read; a missing or
                // non-numeric second token rejects the whole message.
                if (tokens.Count <= 1 || !ushort.TryParse(tokens[1].Value, out var channel))
                {
                    Trace.TraceEvent(TraceEventType.Error, 0,
                                     "ParseAndProcessMessage: Malformed metering message [" + message + "]");
                    return false;
                }

                // The &= does not short-circuit, so every lookup runs and each missing field is
                // logged, not just the first.
                isValid &= addMeterValue(3, "quality");
                isValid &= addMeterValue(4, "audioLeds");
                isValid &= addMeterValue(5, "audioPeak");
                isValid &= addMeterValue(6, "audioRms");

                int antennaIndex = 0;
                int tokenIndex = 7;
                // Each antenna block is a status token of n characters followed by n pairs of LED
                // and status tokens.
                while (tokenIndex < tokens.Count)
                {
                    string antennaStatus = tokens[tokenIndex].Value;
                    meterData.Add($"antennaStatusF{antennaIndex + 1}", antennaStatus);

                    for (ushort i = 0; i < antennaStatus.Length; i++)
                    {
                        // For status "AB" at token 7, tokens 8 and 9 become rfLedsF1_1 and
                        // rfStatusF1_1, and tokens 10 and 11 become rfLedsF1_2 and rfStatusF1_2.
                        isValid &= addMeterValue(tokenIndex + i * 2 + 1, $"rfLedsF{antennaIndex + 1}_{i + 1}");
                        isValid &= addMeterValue(tokenIndex + i * 2 + 2, $"rfStatusF{antennaIndex + 1}_{i + 1}");
                    }

                    antennaIndex++;
                    // Continuing that example, the next block starts at 7 + 1 + 2 * 2 = 12.
                    tokenIndex += 1 + antennaStatus.Length * 2;
                }

                // Message channels are one-based, so channel 2 updates input index 1. Inputs that
                // are null or not Axient channels are skipped without error.
                if (isValid)
                {
                    (GetDeviceIOCollection(SubHostId.Audio).GetInput((ushort)(channel - 1)) as AxientAudioInputChannelDriver)
                        ?.UpdateFromMeterData(meterData);
                }

                // A SAMPLE message never reaches the base parser, even when it is invalid.
                return isValid;
            }

            return base.ParseAndProcessMessage(message);
        }
    }
}
