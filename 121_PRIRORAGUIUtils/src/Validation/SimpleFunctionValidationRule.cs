/*
 * Hands validation to a function supplied through SetValidationFunction. The function returns null
 * for a valid value, or else the error message to show. It must be set before the first
 * validation, because calling a null delegate throws.
 */
using System;
using System.Windows.Controls;
using System.Globalization;

namespace PRIRORA.GUIUtils.Validation
{
    public class SimpleFunctionValidationRule : ValidationRule
    {
        private Func<object, string> validationFunction;

        public SimpleFunctionValidationRule()
        {

        }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            string validationMessage = validationFunction(value); //Null denotes a valid value
            if (validationMessage != null)
            {
                return new ValidationResult(false, validationMessage);
            }
            return ValidationResult.ValidResult;
        }

        public void SetValidationFunction(Func<object, string> validationFunc)
        {
            validationFunction = validationFunc;
        }
    }
}
