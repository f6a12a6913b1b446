/*
 * Lets blank input pass. Any other text goes to IpAddressUtils.ValidIpv4OrHostNameString, which
 * alone decides whether it is accepted.
 */
using System.Globalization;
using System.Windows.Controls;
using PRIRORA.NetworkUtils;

namespace PRIRORA.GUIUtils.Validation
{
    public class IpOrHostNameValidationRule : ValidationRule
    {
        public IpOrHostNameValidationRule()
        {

        }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            string str = (value ?? string.Empty).ToString();

            // Null is turned into empty text first, so it also takes this blank path.
            if (str == string.Empty)
            {
                return ValidationResult.ValidResult;
            }

            if (IpAddressUtils.ValidIpv4OrHostNameString(str))
            {
                // Valid IP address!
                return ValidationResult.ValidResult;
            }

            // Invalid IP address.
            return new ValidationResult(false, "Invalid IP address.");
        }
    }
}
