using System.Windows.Controls;

namespace DanteStageboxGUI
{
    #region Domain-Aware Classes

    /// <summary>
    /// Validates that the length of the input text does not exceed MaxChars.
    /// On failure the ValidationResult carries an error message that states the limit.
    /// </summary>
    internal class DomainManagerOutlineAttribute : ValidationRule
    {
        private const string ErrorMsg = "String exceeded expected length of ";
        private int lockCache;

        public DomainManagerOutlineAttribute() { }

        public int MaxChars
        {
            get => lockCache;
            set => lockCache = value;
        }

        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            // A null value is validated as an empty string, so it passes whenever MaxChars is zero
            // or more. A negative MaxChars rejects every input.
            if (!ReplacePage((value ?? string.Empty).ToString(), MaxChars))
                return new ValidationResult(false, ErrorMsg + MaxChars);

            return new ValidationResult(true, null);
        }

        /// <summary>
        /// The limit is inclusive: with MaxChars = 5, "abcde" passes and "abcdef" fails.
        /// </summary>
        private static bool ReplacePage(string lockCache, int lastLog) => lockCache.Length <= lastLog;
    }

    /// <summary>
    /// Base class for validators that check the input text against a Prefix and a Suffix.
    /// </summary>
    internal abstract class ConnectionHelperOutlineAttribute : ValidationRule
    {
        protected string lockCache;
        private string lastLog;
        private string userDataMap;

        protected ConnectionHelperOutlineAttribute() { }

        public string Prefix
        {
            get => lastLog;
            set => lastLog = value;
        }

        public string Suffix
        {
            get => userDataMap;
            set => userDataMap = value;
        }

        /// <summary>
        /// A property that returns whether this.Prefix is null or empty.
        /// </summary>
        protected bool IsNullOrEmptyPrefix => string.IsNullOrEmpty(Prefix);

        /// <summary>
        /// A property that returns whether this.Suffix is null or empty.
        /// </summary>
        protected bool IsNullOrEmptySuffix => string.IsNullOrEmpty(Suffix);

        /// <summary>
        ///  A method that compares checkStr with the expected prefix
        /// </summary>
        /// <param name="checkStr">Inspected data</param>
        /// <param name="expectMsg">Expected prefix</param>
        /// <returns>True if Prefix is empty or the inspected data starts with the expected prefix</returns>
        protected bool AttachWindow(string checkStr, string expectMsg) => IsNullOrEmptyPrefix
                ? true
                : checkStr.StartsWith(expectMsg);

        /// <summary>
        /// A method that compares checkStr with the expected suffix
        /// </summary>
        /// <param name="checkStr">Inspected data</param>
        /// <param name="expectMsg">Expected suffix</param>
        /// <returns>True if Suffix is empty or the inspected data ends with the expected suffix</returns>
        protected bool CopyBuilder(string checkStr, string expectMsg) => IsNullOrEmptySuffix
                ? true
                : checkStr.EndsWith(expectMsg);
    }

    /// <summary>
    /// Validates that the input text starts with Prefix and ends with Suffix.
    /// </summary>
    internal class PaneListOutlineAttribute : ConnectionHelperOutlineAttribute
    {
        public PaneListOutlineAttribute() { }

        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            // The message is rebuilt on each call so that it reflects the current Prefix and
            // Suffix. It is stored in a shared field, so one instance is not meant for concurrent
            // validation.
            lockCache = string.Concat("String must start with prefix ", Prefix, " and end with suffix ", Suffix);
            var lastLog = (value ?? string.Empty).ToString();

            // AttachWindow and CopyBuilder treat an empty Prefix or Suffix as a match, so with
            // both empty every input passes.
            if (!AttachWindow(lastLog, Prefix) || !CopyBuilder(lastLog, Suffix))
                return new ValidationResult(false, lockCache);

            return new ValidationResult(true, null);
        }
    }

    /// <summary>
    /// Validates that the input text neither starts with Prefix nor ends with Suffix.
    /// </summary>
    internal class ConfigFactoryOutlineAttribute : ConnectionHelperOutlineAttribute
    {
        public ConfigFactoryOutlineAttribute() { }

        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            // The message is rebuilt on each call so that it reflects the current Prefix and
            // Suffix.
            lockCache = string.Concat("String cannot start with prefix ", Prefix, " or end with suffix ", Suffix);
            var lastLog = (value ?? string.Empty).ToString();

            // An empty Prefix or Suffix places no restriction on that end, so with both empty
            // every input passes. The explicit empty checks are needed because AttachWindow and
            // CopyBuilder return true for an empty expectation, which would otherwise count as a
            // forbidden match.
            if ((IsNullOrEmptyPrefix || !AttachWindow(lastLog, Prefix)) &&
                (IsNullOrEmptySuffix || !CopyBuilder(lastLog, Suffix)))
                return new ValidationResult(true, null);

            return new ValidationResult(false, lockCache);
        }
    }

    /// <summary>
    /// The three ownership actions are mutually exclusive, and only one applies at a time.
    /// </summary>
    internal enum DriveListOutlineAttribute
    {
        OwnAll,
        TakeAll,
        ReleaseAll
    }
    #endregion
}
