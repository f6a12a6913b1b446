/*
 * Checks, as a WPF binding validation rule, that a value's text is at most MaxChars characters
 * long, and fails with a message that names the limit otherwise.
 */
using System;
using System.Windows.Controls;

namespace DanteStageboxGUI
{
    /// <summary>
    /// Handles validating string lengths for device name.
    /// </summary>
    class DeviceService:ValidationRule
    {
        private const string ErrorMsg = "String exceeded expected length of ";
        /// <summary>
        /// This defaults to zero, so until MaxChars is set only an empty or null value passes.
        /// </summary>
        private int maxChars = 0;

        public DeviceService():base(){
            
        }

        public int MaxChars
        {
            get { return this.maxChars; }
            set { this.maxChars = value; }
        }

        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            // A null value becomes an empty string, which always passes, and any other object is
            // checked through its ToString text.
            string valueString = (value ?? string.Empty).ToString();
            if (!IsWithinLength(valueString, MaxChars))
            {
                // The limit is appended to the message, so a MaxChars of 8 gives "String exceeded
                // expected length of 8".
                return new ValidationResult(false,ErrorMsg +MaxChars);
            }
            else
            {
                return new ValidationResult(true, null);
            }
           
        }
        private static bool IsWithinLength(string valueString, int maxLength)
        {
            return (valueString.Length <= maxLength);

        }
    }
   
}
