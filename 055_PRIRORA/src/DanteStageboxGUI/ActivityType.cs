/*
 * Base for WPF validation rules that test a string against an optional Prefix and Suffix. Derived
 * rules set ErrorMessage in Validate and combine the two checks below, where a null or empty
 * Prefix or Suffix makes its check pass.
 */
using System.Windows.Controls;

namespace DanteStageboxGUI
{
    abstract class ActivityType : ValidationRule
    {
        protected string ErrorMessage;
        private string _prefix;
        private string _suffix;
        protected ActivityType()
        {
        }
        public string Prefix
        {
            get { return _prefix; }
            set { _prefix = value; }
        }
        public string Suffix
        {
            get { return _suffix; }
            set { _suffix = value; }
        }
        protected bool IsNullOrEmptyPrefix
        {
            get
            {
                return string.IsNullOrEmpty(Prefix);
            }
        }
        protected bool IsNullOrEmptySuffix
        {
            get
            {
                return string.IsNullOrEmpty(Suffix);
            }
        }
        /// <summary>
        /// Passes whenever Prefix is null or empty, whatever cq holds; otherwise data must start
        /// with cq, so callers pass Prefix here.
        /// </summary>
        protected bool LoadCondition(string data, string cq)
        {
            return IsNullOrEmptyPrefix || data.StartsWith(cq);
        }
        protected bool FormatLine(string data, string at)
        {
            return IsNullOrEmptySuffix || data.EndsWith(at);
        }
    }
}
