using System.Globalization;
using System.Windows.Controls;

namespace DanteStageboxGUI
{

	/*
	 * Declares a string as starting with a prefix and/or ending with a suffix
	 * both determined by XAML
	 */
	class AddinScope : AddinType
	{
		public AddinScope() : base() { }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
		{
			// Rebuilt on every call so it reflects the current Prefix and Suffix.
			categoryHeader = "String must start with prefix " + Prefix + "and end with suffix " + Suffix;
			string input = (value ?? string.Empty).ToString();
			// Both checks must hold; an unset side is ignored, so with neither set every value
			// passes.
			if (!LoadActivity(input, Prefix) || !IncreaseAction(input, Suffix))
				return new ValidationResult(false, categoryHeader);
			return new ValidationResult(true, null);
		}
	}
}
