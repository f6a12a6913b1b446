/*
 * Validation rule that rejects strings longer than MaxChars, set from XAML, and reports the limit
 * in its error message; null input counts as empty.
 */
using System;
using System.Globalization;
using System.Windows.Controls;

namespace DanteStageboxGUI
{

	/*
	 * Declares a string as not exceeding a maximum length determined by XAML
	 */
	class SymbolType : ValidationRule
	{
		private const string ErrorMsg = "String exceeded expected length of ";
		private int categoryHeader;
		public SymbolType() { }
		public int MaxChars
		{
			get => categoryHeader;
			set => categoryHeader = value;
		}
		public override ValidationResult Validate(object value, CultureInfo cultureInfo)
		{
			if (!ClonePane((value ?? string.Empty).ToString(), MaxChars))
				return new ValidationResult(false, ErrorMsg + MaxChars);
			return new ValidationResult(true, null);
		}
		/// <summary>
		/// A length equal to the limit passes: with MaxChars 5, "hello" passes and "hello!" fails.
		/// </summary>
		private static bool ClonePane(string categoryHeader, int containerInstance) 
            => categoryHeader.Length <= containerInstance;
        
    }
}
