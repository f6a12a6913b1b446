/*
 * Expands OSC address templates that use an asterisk as a channel placeholder, and recovers the
 * channel number from a concrete address. Expansion adds the configured prefix if it is missing
 * and substitutes the number. Recovery strips the prefix from both strings, reads the digits at
 * the placeholder position in the address, and then confirms the match by rebuilding the address
 * from the template.
 */
using System.Text;

namespace PRIRORA.OscControl.Assigner
{
    public class OscAddressTranslator
    {
        public const string ChannelPlaceholder = "*";

        public OscAddressTranslator(string oscAddressPrefix)
        {
            OscAddressPrefix = oscAddressPrefix;
        }

        public string OscAddressPrefix { get; }

        public string GetFullChannelAddress(string oscAddress, int channelNumber)
        {
            var stringBuilder = new StringBuilder();
            if (!string.IsNullOrEmpty(OscAddressPrefix) && !oscAddress.StartsWith(OscAddressPrefix))
            {
                stringBuilder.Append(OscAddressPrefix);
            }
            stringBuilder.Append(oscAddress.Replace(ChannelPlaceholder, channelNumber.ToString()));

            return stringBuilder.ToString();
        }

        public bool TryGetChannelNumberFromAddress(string oscAddress, string addressTemplate, out int channelNumber)
        {
            if (!string.IsNullOrEmpty(OscAddressPrefix))
            {
                // Replace removes every occurrence of the prefix, not only a leading one.
                oscAddress = oscAddress.Replace(OscAddressPrefix, string.Empty);
                addressTemplate = addressTemplate.Replace(OscAddressPrefix, string.Empty);
            }
            
            if (!addressTemplate.Contains(ChannelPlaceholder))
            {
                channelNumber = 0;
                return false;
            }

            var index = addressTemplate.IndexOf(ChannelPlaceholder, System.StringComparison.Ordinal);

            var end = index;
            while (end < oscAddress.Length && char.IsDigit(oscAddress[end]))
            {
                end++;
            }
            // No digits give an empty string, which TryParse rejects.
            var digits = end > index ? oscAddress.Substring(index, end - index) : string.Empty;

            // The run of digits at the placeholder position is parsed.
            if (!int.TryParse(digits, out channelNumber))
            {
                return false;
            }

            // The rebuild check rejects addresses that differ elsewhere. It also rejects leading
            // zeros: "/ch/012/fader" parses as 12 but rebuilds as "/ch/12/fader".
            if (addressTemplate.Replace(ChannelPlaceholder, channelNumber.ToString()).Equals(oscAddress))
            {
                return true;
            }

            return false;
        }
    }
}
