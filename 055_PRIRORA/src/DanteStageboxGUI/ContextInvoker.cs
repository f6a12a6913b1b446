using System.Globalization;
using System.Windows.Controls;

namespace DanteStageboxGUI
{

	/*
	 * Declares a string as not starting with a prefix or ending with a suffix
	 * both determined by XAML
	*/
    class ContextInvoker : AddinType
	{
		public ContextInvoker() : base() { }
		
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
		{
			categoryHeader = "String cannot start with prefix " + Prefix + " or end with suffix " + Suffix;
			string input = (value ?? string.Empty).ToString();
			// Valid only when neither the set prefix matches nor the set suffix matches; an unset
			// side never rejects.
			if ((IsNullOrEmptyPrefix || !LoadActivity(input, Prefix))
				&& 
				(IsNullOrEmptySuffix ||	!IncreaseAction(input, Suffix)))
				return new ValidationResult(true, null);
			return new ValidationResult(false, categoryHeader);
		}
	}
}
