/*
 * Frames outgoing text commands for a Dante stagebox and routes incoming replies to registered
 * device parameters, as a serial Dante driver whose connection depends on a licensed feature.
 * Outgoing GET and SET commands are upper-cased, wrapped in "< ... >" frames by BuildData and
 * passed to SendData. Incoming data is split back into messages by ProcessData, then
 * ParseAndProcessMessage turns each REP reply into a lookup key and hands its value to the
 * matching parameter. A licence change event makes the base class check again whether a connection
 * is allowed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor;
using static PRIRORA.NetworkTypes.LicenceManagerArgs.LicenceFeatures;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.UtilsLib;

namespace PRIRORA.RenveliaDanteDevice
{
    public abstract class DeviceDriver : SerialDanteDeviceDriver
    {
        protected abstract StringDeviceParameter GetConnectionAddressParameter();
        protected abstract BoolDeviceParameter GetConnectionStatusParameter();

        protected DeviceDriver(IHostsDevices host, ushort indexOnHost) : base(host, indexOnHost)
        {
            LicensedFeaturesProviderRegistry.Instance.LicensedFeaturesChanged += OnLicensedFeaturesChanged;
        }

        /// <summary>
        /// Connection is only allowed while the registry reports the RenveliaStageboxControl
        /// feature as licensed.
        /// </summary>
        public override bool IsConnectionAllowed => LicensedFeaturesProviderRegistry.Instance.IsFeatureLicensed(LicensedFeature.RenveliaStageboxControl);

        protected override string ConnectionAllowedDebugString => $"{IsConnectionAllowed} (Licence Provider = {LicensedFeaturesProviderRegistry.Instance.IsProviderRegistered})";

        protected override int ConnectionPort { get; set; } = 2202;


        /// <summary>
        /// Raised by the registry, so a licence granted or revoked at runtime updates the
        /// connection state without a restart.
        /// </summary>
        private void OnLicensedFeaturesChanged(object sender, EventArgs eventArgs)
        {
            HandleConnectionAllowedChanged();
        }

        #region Message APIs

        /// <summary>
        /// Returns false and sends nothing for a null or empty name; for example "gain" is sent as
        /// "&lt; GET GAIN &gt;".
        /// </summary>
        public override bool SendGetMessage(string parameterName)
        {
            if (string.IsNullOrEmpty(parameterName))
            {
                return false;
            }
            string message = "GET " + parameterName.ToUpperInvariant();
            string data;
            BuildData(new[] { message } , out data);
            SendData(data);
            return true;
        }

        /// <summary>
        /// Both name and value are upper-cased, so "mute" "on" becomes "&lt; SET MUTE ON &gt;";
        /// either being null or empty sends nothing.
        /// </summary>
        public override bool SendSetMessage(string parameterName, string value)
        {
            if (string.IsNullOrEmpty(parameterName) || string.IsNullOrEmpty(value))
            {
                return false;
            }
            string message = "SET " + parameterName.ToUpperInvariant() + " " + value.ToUpperInvariant();
            string data;
            BuildData(new[] { message }, out data);
            SendData(data);
            return true;
        }

        protected override bool ParseAndProcessMessage(string message)
        {
            string parameterNameString = null;
            string value = null;

            int? value1 = null;
            int? value2 = null;

            // Tokens are runs without whitespace or braces, or one brace-delimited block, so a
            // braced value stays a single token.
            MatchCollection components = Regex.Matches(message, @"[^\s{}]+|\{.*\}");
            if (components.Count > 0 && components[0].Value.Equals("REP"))
            {
                if (components.Count < 3)
                {
                    return false;
                }

                // The last token is always taken as the value, whatever the token count.
                value = components[components.Count - 1].Value;

                if (components.Count == 3) // no channel or sub-channel parameter
                {
                    parameterNameString = components[1].Value;
                }
                else
                {
                    // The channel token must be an integer, or int.Parse throws.
                    value1 = int.Parse(components[1].Value);
                    parameterNameString = components[2].Value;
                    if (components.Count == 5)
                    {
                        value2 = int.Parse(components[3].Value);
                    }
                }

                // Builds the registration key from channel, name and sub-channel; "REP 2 MUTE 1
                // ON" gives key "2 MUTE 1" and value "ON".
                StringBuilder registeredName = new StringBuilder();
                if (value1.HasValue)
                {
                    registeredName.Append(value1);
                }

                if (registeredName.Length > 0)
                {
                    registeredName.Append(" ");
                }

                registeredName.Append(parameterNameString);

                if (registeredName.Length > 0)
                {
                    registeredName.Append(" ");
                }

                registeredName.Append(value2);

                DeviceParameter parameter;
                // A reply for an unregistered name is dropped but still counts as handled.
                if (TryGetRegisteredParameterForName(registeredName.ToString(), out parameter))
                {
                    parameter.ProcessNativeValue(value);
                }

                return true;
            }
            return false;
        }
        #endregion

        protected override bool BuildData(IEnumerable<string> messages, out string data)
        {
            StringBuilder valuesToSend = new StringBuilder();
            // Null messages are skipped and the rest are joined back to back with no separator.
            messages.WhereNotNull().ForEach(message => valuesToSend.Append("< " + message + " >"));
            data = valuesToSend.ToString();
            return true;
        }

        protected override bool ProcessData(string dataToParse, out string[] messages)
        {
            // Only text between "< " and " >" that contains no angle bracket is kept, so "< REP
            // GAIN 3 >" yields "REP GAIN 3".
            MatchCollection matches = Regex.Matches(dataToParse, @"< ([^<>]*) >");
            messages = matches.OfType<Match>().Select(match => ExtractMessage(match)).WhereNotNull().ToArray();
            return true;
        }

        #region Helper functions

        private static string ExtractMessage(Match match)
        {
            if (match.Groups.Count < 2)
            {
                return null;
            }

            return match.Groups[1].Value;
        }
        #endregion
    }
}
