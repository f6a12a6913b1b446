using System.Globalization;
using System.Windows.Controls;

namespace DanteStageboxGUI
{
    /// <summary>
    /// Input validation: content cannot start with the specified
    /// prefix or end with the specified suffix.
    /// </summary>
    internal class DeviceTableActivityQueue : NodeTableActivityQueue
    {
        public DeviceTableActivityQueue() : base() { }

        /// <summary>
        /// Check if validate is passed
        /// </summary>
        /// <param name="value"></param>
        /// <param name="cultureInfo"></param>
        /// <returns></returns>
        public override ValidationResult Validate(object value,
            CultureInfo cultureInfo)
        {
            errorMessage = "String cannot start with prefix " + Prefix +
                          " or end with suffix " + Suffix;

            string userInput = (value ?? string.Empty).ToString();
            // The empty checks are needed because the helpers return true when the affix is unset,
            // which would otherwise reject every input. && binds tighter than ||.
            if (!IsNullOrEmptyPrefix && StartsWithPrefix(userInput, Prefix) ||
                !IsNullOrEmptySuffix && EndsWithSuffix(userInput, Suffix))
            {
                return new ValidationResult(false, errorMessage);
            }

            return new ValidationResult(true, null);
        }
    }
}
