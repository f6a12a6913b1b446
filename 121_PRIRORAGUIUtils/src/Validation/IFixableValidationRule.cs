namespace PRIRORA.GUIUtils.Validation
{
    /// <summary>
    /// Implemented by a ValidationRule type when it wants to try
    /// to fix invalid input.
    /// </summary>
    public interface IFixableValidationRule
    {
        /// <summary>
        /// Return a string which does or could, in the future, pass the validation rule
        /// using the input text.
        /// </summary>
        /// <param name="text">text which failed rule validation and needs to be fixed.</param>
        /// <returns>text which passes validation checks.</returns>
        string FixText(string text);
    }
}
