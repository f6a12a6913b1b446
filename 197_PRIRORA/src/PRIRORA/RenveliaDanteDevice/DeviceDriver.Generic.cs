using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using PRIRORA.IODevice;
using System.Collections;
using PRIRORA.IODevice.Parameter;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.NetworkTypes.LicenceManagerArgs;
using PRIRORA.SolraLor;
using PRIRORA.UtilsLib;

namespace PRIRORA.RenveliaDanteDevice
{
    public abstract class DeviceDriver<TDeviceParameterId> : SerialDanteDeviceDriver<TDeviceParameterId> where TDeviceParameterId : struct
    {
        private static readonly int DefaultConnectionPort = 2202;
        private int connectionPort = DefaultConnectionPort;

        protected DeviceDriver(IHostsDevices host, ushort indexOnHost)
            : base(host, indexOnHost)
        {
            // The subscription lets the connection be re-evaluated when the licence changes,
            // without polling.
            LicensedFeaturesProviderRegistry.Instance.LicensedFeaturesChanged += OnLicensedFeaturesChanged;
        }

        /// <summary>
        /// Indicates whether the licence permits connecting to the device.
        /// </summary>
        public override bool IsConnectionAllowed
        {
            get { return LicensedFeaturesProviderRegistry.Instance.IsFeatureLicensed(LicenceFeatures.LicensedFeature.RenveliaStageboxControl); }
        }

        protected override string ConnectionAllowedDebugString
        {
            get { return String.Format("{0} (Licence Provider = {1})", IsConnectionAllowed, LicensedFeaturesProviderRegistry.Instance.IsProviderRegistered); }
        }

        /// <summary>
        /// The port on which commands are sent to the device.
        /// </summary>
        protected override int ConnectionPort { get { return connectionPort; } set { connectionPort = value; } }

        /// <summary>
        /// Handles when the licensed features change.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnLicensedFeaturesChanged(object sender, EventArgs e)
        {
            HandleConnectionAllowedChanged();
        }

        /// <summary>
        /// Sends a GET message to the device for the parameter with the given name.
        /// </summary>
        /// <param name="parameterName"></param>
        /// <returns></returns>
        public override bool SendGetMessage(string parameterName)
        {
            if (String.IsNullOrEmpty(parameterName)) { return false; }
            // Name and value are upper-cased before sending, so a mixed-case value cannot be set.
            String message = "GET " + parameterName.ToUpperInvariant();

            String data;
            BuildData(new String[] { message }, out data);
            base.SendData(data);
            return true;
        }

        /// <summary>
        /// Sends a SET message that sets the given value for the parameter with the given name.
        /// </summary>
        /// <param name="parameterName"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public override bool SendSetMessage(string parameterName, string value)
        {
            // An empty value is refused, so a parameter cannot be set to an empty string.
            if (String.IsNullOrEmpty(parameterName) || String.IsNullOrEmpty(value)) { return false; }
            String message = "SET " + parameterName.ToUpperInvariant() + " " + value.ToUpperInvariant();
            String data;
            BuildData(new String[] { message }, out data);
            base.SendData(data);
            return true;
        }

        /// <summary>
        /// Processes messages sent by the device, parsing them and making the Parameter values available.
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        protected override bool ParseAndProcessMessage(string message)
        {
            String value = null;
            String chan1 = null;
            int? chan2 = null;
            int? indexed = null;

            // Substring(4) drops the first four characters of the frame body, e.g. "REP " in "REP
            // 1 AUDIO_GAIN 0100", so the rest is tokens; a message shorter than four characters
            // is not consumed. A token is either a run without whitespace or braces, or one brace
            // group kept whole, so a braced value may contain spaces.
            if (message.Length < 4)
            {
                return false;
            }
            MatchCollection matches = Regex.Matches(message.Substring(4), @"[^\s{}]+|\{.*\}");

            if (matches.Count < 2)
            {
                return false;
            }

            // The last token is always the value; the tokens before it name the parameter, with an
            // optional leading index and optional trailing second channel.
            value = matches[matches.Count - 1].Value;

            if (matches.Count == 2)
            {
                chan1 = matches[0].Value;
            }
            else
            {
                // With three or more tokens the first must be an integer, otherwise the message
                // is not consumed and false is returned.
                int parsedIndex;
                if (!int.TryParse(matches[0].Value, out parsedIndex))
                {
                    return false;
                }
                indexed = parsedIndex;

                chan1 = matches[1].Value;

                // With five or more tokens the third is not read as chan2 and the name is built
                // from index and chan1 only.
                if (matches.Count == 4)
                {
                    int parsedChan2;
                    if (!int.TryParse(matches[2].Value, out parsedChan2))
                    {
                        return false;
                    }
                    chan2 = parsedChan2;
                }
            }

            // Builds the lookup key as "index chan1 chan2", e.g. "1 AUDIO_GAIN" for a reply with
            // two name tokens.
            StringBuilder fullParameterName = new StringBuilder();
            if (indexed.HasValue)
            {
                fullParameterName.Append(indexed);
            }
            if (fullParameterName.Length > 0)
            {
                fullParameterName.Append(" ");
            }
            fullParameterName.Append(chan1);
            // Because chan1 is never empty here, a space is always appended before chan2, so a key
            // without chan2 ends in a trailing space.
            if (fullParameterName.Length > 0)
            {
                fullParameterName.Append(" ");
            }
            fullParameterName.Append(chan2);

            DeviceParameter parameter;
            // Replies for names with no registered parameter are still reported as handled.
            if (base.TryGetRegisteredParameterForName(fullParameterName.ToString(), out parameter))
            {
                parameter.ProcessNativeValue(value);
            }

            return true;
        }

        protected override bool BuildData(IEnumerable<string> messages, out string data)
        {
            MessageFramer framer = new MessageFramer();

            framer.builder = new StringBuilder();
            // Null messages are skipped; each remaining one is wrapped in the same "< ... >" form
            // that ProcessData expects.
            messages.WhereNotNull().ForEach(framer.AppendFramed);
            data = framer.builder.ToString();

            return true;
        }

        protected override bool ProcessData(string dataToParse, out String[] messages)
        {
            // Only frames written exactly as "< body >" with single spaces are taken, and the body
            // may not contain angle brackets; text outside frames and unterminated frames are
            // dropped.
            MatchCollection matches = Regex.Matches(dataToParse, @"< ([^<>]*) >");
            messages = matches.OfType<Match>().Select((match) =>
            {
                if (match.Groups.Count < 2)
                {
                    return null;
                }

                return match.Groups[1].Value;
            }).WhereNotNull().ToArray();
            return true;
        }

        protected abstract StringDeviceParameter GetConnectionAddressParameter();

        protected abstract BoolDeviceParameter GetConnectionStatusParameter();

        private sealed class MessageFramer
        {
            public StringBuilder builder;

            internal void AppendFramed(string message)
            {
                this.builder.Append("< " + message + " >");
            }
        }
    }
}
