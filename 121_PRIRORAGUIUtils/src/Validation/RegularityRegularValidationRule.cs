/*
 * Parses the text as an int and requires it to lie between Regularity.Min() and Regularity.Max()
 * inclusive. Any exception during parsing is caught, including one from a non-string or null
 * value, and its message is shown after "Illegal characters or ". Empty text skips parsing and is
 * range-checked as 0.
 */
using System;
using System.Windows.Controls;
using System.Globalization;
using PRIRORA.NetworkTypes;

namespace PRIRORA.GUIUtils.Validation
{
    public class RegularityRegularValidationRule : ValidationRule
    {
        private AssignerRegularity regularity;

        public RegularityRegularValidationRule()
        {

        }

        public AssignerRegularity Regularity { get { return regularity; } set { regularity = value; } }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            int nr = 0;
            try
            {
                if (((string)value).Length > 0)
                    nr = int.Parse((string)value);
            }
            catch (Exception e)
            {
                return new ValidationResult(false, "Illegal characters or " + e.Message);
            }
            if ((nr < Regularity.Min()) || (nr > Regularity.Max()))
            {
                return new ValidationResult(false,
                  "Please enter a regular in the range: " + Regularity.Min() + " - " + Regularity.Max() + ".");
            }
            return new ValidationResult(true, null);
        }
    }
}
