/*
 * An abstract base for validation rules that keeps configurable Prefix and Suffix strings. It
 * offers matching helpers that treat a null or empty Prefix or Suffix as always matched. Derived
 * Validate methods set the shared error text before they test input.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace DanteStageboxGUI {
    abstract class PathScopeGroupAttribute : ValidationRule {
        /// <summary>
        /// Derived Validate methods overwrite this field on every call.
        /// </summary>
        protected string error;
        string _prefix;
        string _suffix;

        protected PathScopeGroupAttribute() : base() {
        }

        public string Prefix {
            get { return _prefix; }
            set { _prefix = value; }
        }

        public string Suffix {
            get { return _suffix; }
            set { _suffix = value; }
        }

        protected bool IsNullOrEmptyPrefix {
            get { return string.IsNullOrEmpty( Prefix ); }
        }

        protected bool IsNullOrEmptySuffix {
            get { return string.IsNullOrEmpty( Suffix ); }
        }

        /// <summary>
        /// Emptiness is judged from the Prefix property, but matching uses the prefix argument.
        /// StartsWith and EndsWith here use culture-sensitive comparison.
        /// </summary>
        protected bool IsPrefix( string stringValue, string prefix ) {
            return ( IsNullOrEmptyPrefix || stringValue.StartsWith( prefix ) );
        }

        protected bool IsSuffix( string stringValue, string suffix ) {
            return ( IsNullOrEmptySuffix || stringValue.EndsWith( suffix ) );
        }
    }
}
