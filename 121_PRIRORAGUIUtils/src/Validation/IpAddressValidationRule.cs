/*
 * Checks that non-empty text parses with IPAddress.TryParse, which accepts IPv6 as well as IPv4
 * forms. Blank input passes, so the field can be left unset.
 */
using System.Globalization;
using System.Windows.Controls;
using System.Net;

namespace PRIRORA.GUIUtils.Validation
{
    public class IpAddressValidationRule : ValidationRule
    {
        public IpAddressValidationRule()
        {

        }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            string ipStr = (value ?? string.Empty).ToString();
            
            // Null values arrive here as empty text, so they count as blank and pass.
            if (ipStr == string.Empty)
            {
                return ValidationResult.ValidResult;
            }

            // Try to convert to IPAddress.
            IPAddress result;
            if (IPAddress.TryParse(ipStr, out result))
            {
                // Valid IP address!
                return ValidationResult.ValidResult;
            }

            // Invalid IP address.
            return new ValidationResult(false, "Invalid IP address.");
        }
    }
}
