/*
 * Fails when the text already appears in the bound CurrentValues list. A missing checker, a null
 * list or an empty list lets every value pass.
 */
using System.Globalization;
using System.Windows.Controls;

namespace PRIRORA.GUIUtils.Validation
{
    public class UniqueNameValidationRule : ValidationRule
    {
        private StringListValidationChecker currentValues;

        public UniqueNameValidationRule()
        {

        }

        public StringListValidationChecker CurrentValues { get { return currentValues; } set { currentValues = value; } }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            string str = (value ?? string.Empty).ToString();
            // List.Contains uses ordinal, case-sensitive string equality, so with "Main" in the
            // list, "Main" fails but "main" passes.
            if (CurrentValues?.CurrentList != null
                && CurrentValues.CurrentList.Count > 0
                && CurrentValues.CurrentList.Contains(str))
            {
                return new ValidationResult(false, str + " already exists. Please enter a unique value");
            }
            return ValidationResult.ValidResult;
        }
    }
}
