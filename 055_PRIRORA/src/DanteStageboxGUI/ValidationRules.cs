/*
 * WPF validation rules for bound text input: one rejects text longer than a set maximum, and a
 * shared base holds an optional prefix and suffix that two rules check, one requiring both and one
 * forbidding either. Each Validate turns a null value into an empty string before checking it. A
 * failure returns an invalid result with a message, and a pass returns a valid result with null
 * content.
 */
namespace DanteStageboxGUI
{
    using System.Globalization;
    using System.Windows.Controls;
    
    
    /// <summary>
    /// ContextInvokerConditionSet
    /// </summary>
    internal class ContextInvokerConditionSet : ValidationRule
    {
        private const string ErrorMsg = "String exceeded expected length of ";
        /// <summary>
        /// Defaults to 0, so when MaxChars is never set only empty or null input passes.
        /// </summary>
        private int maxChars;

        #region Public Properties

        public ContextInvokerConditionSet()
        {
        }
        
        public int MaxChars { get => maxChars; set => maxChars = value; }

        #endregion

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // With MaxChars 5, "abcde" passes and "abcdef" fails; a null value has length 0 and
            // passes for any non-negative limit.
            if (!IsWithinLength((value ?? string.Empty).ToString(), MaxChars))
            {
                return new ValidationResult(false, ErrorMsg + MaxChars);
            }

            return new ValidationResult(true, null);
        }

        private static bool IsWithinLength(string text, int maxLength)
        {
            return text.Length <= maxLength;
        }
    }

    /// <summary>
    /// ViewCollectionConditionSet
    /// </summary>
    internal abstract class ViewCollectionConditionSet : ValidationRule
    {
        /// <summary>
        /// Each derived Validate rebuilds this before returning it, so it reflects the current
        /// Prefix and Suffix.
        /// </summary>
        protected string failureMessage;

        protected ViewCollectionConditionSet()
        {
        }

        public string Prefix { get; set; }

        public string Suffix { get; set; }

        protected bool IsNullOrEmptyPrefix
        {
            get { return string.IsNullOrEmpty(Prefix); }
        }

        protected bool IsNullOrEmptySuffix
        {
            get { return string.IsNullOrEmpty(Suffix); }
        }

        /// <summary>
        /// This tests the Prefix property rather than the parameter, so an unset Prefix passes any
        /// text.
        /// </summary>
        protected bool StartsWithPrefix(string text, string prefix)
        {
            return IsNullOrEmptyPrefix || text.StartsWith(prefix);
        }

        protected bool EndsWithSuffix(string text, string suffix)
        {
            return IsNullOrEmptySuffix || text.EndsWith(suffix);
        }
    }

    /// <summary>
    /// WindowProviderConditionSet
    /// </summary>
    internal class WindowProviderConditionSet : ViewCollectionConditionSet
    {
        public WindowProviderConditionSet()
        {
        }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            failureMessage = "String must start with prefix " + Prefix + "and end with suffix " + Suffix;

            string wrapperValue = (value ?? string.Empty).ToString();

            // When Prefix and Suffix are both unset, every value passes.
            if (!StartsWithPrefix(wrapperValue, Prefix) ||
                !EndsWithSuffix(wrapperValue, Suffix))
            {
                return new ValidationResult(false, failureMessage);
            }

            return new ValidationResult(true, null);
        }
    }

    /// <summary>
    /// BitmapContextConditionSet
    /// </summary>
    internal class BitmapContextConditionSet : ViewCollectionConditionSet
    {
        public BitmapContextConditionSet()
        {
        }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            failureMessage = "String cannot start with prefix " + Prefix + "or end with suffix " + Suffix;

            string wrapperValue = (value ?? string.Empty).ToString();

            // These guards are needed because the helpers return true for an unset affix, which
            // would otherwise reject everything. With Prefix "x" and no Suffix, "xa" fails and
            // "ax" passes.
            if (!IsNullOrEmptyPrefix && StartsWithPrefix(wrapperValue, Prefix) ||
                (!IsNullOrEmptySuffix && EndsWithSuffix(wrapperValue, Suffix)))
            {
                return new ValidationResult(false, failureMessage);
            }

            return new ValidationResult(true, null);
        }
    }

    /// <summary>
    /// PaneStreamConditionSet
    /// </summary>
    internal enum PaneStreamConditionSet
    {
        OwnAll,

        TakeAll,

        ReleaseAll,
    }
}
