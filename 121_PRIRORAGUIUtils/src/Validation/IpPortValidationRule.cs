/*
 * Checks a port number in two stages: the text must parse as an int, and the number must then pass
 * PortHelpers.PortIsWithinRange. Blank input passes. Each stage has its own message, so the user
 * can see which check failed.
 */
using System.Globalization;
using System.Windows.Controls;
using PRIRORA.UtilsLib;

namespace PRIRORA.GUIUtils.Validation
{
    public class IpPortValidationRule : ValidationRule
    {
        public IpPortValidationRule()
        {

        }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            string ipPortStr = (value ?? string.Empty).ToString();

            if (ipPortStr == string.Empty)
            {
                return ValidationResult.ValidResult;
            }

            // Check for invalid characters (non-numeric).
            int port;
            // Text too large for an int, such as "99999999999", fails here with the integer
            // message, not the range message.
            if (!int.TryParse(ipPortStr, out port))
            {
                return new ValidationResult(false, "Port number must be an integer value.");
            }

            // Check the port value is within a valid port range.
            if (!PortHelpers.PortIsWithinRange(port))
            {
                return new ValidationResult(false, "Port number is not within the valid range.");
            }

            // Port is valid!
            return ValidationResult.ValidResult;
        }
    }
}
