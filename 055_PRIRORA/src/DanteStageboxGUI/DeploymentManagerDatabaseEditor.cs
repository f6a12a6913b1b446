/*
 * Serves as a base for WPF validation rules that check text against an optional Prefix and Suffix.
 * Derived rules fill errorMessage and call the helpers. Each helper returns true whenever its
 * affix is null or empty, so an unset affix never constrains the text.
 */
using System.Windows.Controls;

namespace DanteStageboxGUI
{
    abstract class DeploymentManagerDatabaseEditor : ValidationRule
    {
        /// <summary>
        /// Derived rules set this inside Validate, so it always matches the latest check.
        /// </summary>
        protected string errorMessage;
        string prefix;
        string suffix;

        protected DeploymentManagerDatabaseEditor() { }

        public string Prefix
        {
            get { return prefix; }
            set { prefix = value; }
        }

        public string Suffix
        {
            get { return suffix; }
            set { suffix = value; }
        }

        protected bool IsNullOrEmptyPrefix
        {
            get { return string.IsNullOrEmpty(Prefix); }
        }

        protected bool IsNullOrEmptySuffix
        {
            get { return string.IsNullOrEmpty(Suffix); }
        }

        /// <summary>
        /// Emptiness is tested on the Prefix property, not on the start argument. StartsWith here
        /// compares using the current culture.
        /// </summary>
        protected bool StartsWithPrefix(string text, string start)
        {
            return IsNullOrEmptyPrefix || text.StartsWith(start);
        }

        protected bool EndsWithSuffix(string text, string end)
        {
            return IsNullOrEmptySuffix || text.EndsWith(end);
        }
    }
}
