/*
 * Base for validation rules that compare input with a Prefix and a Suffix set from XAML; derived
 * rules put their error message in categoryHeader.
 */
using System.Windows.Controls;

namespace DanteStageboxGUI
{

	/*
	 * Base for rules checking a string against a prefix and a suffix
	 */
	abstract class AddinType : ValidationRule
	{
		protected string categoryHeader;
		private string containerInstance;
		private string logCount;

        protected AddinType()
		{

		}
		public string Prefix
		{
			get => containerInstance;
			set => containerInstance = value;
		}
		public string Suffix
		{
			get => logCount;
			set => logCount = value;
		}
        
      

        protected bool IsNullOrEmptyPrefix => string.IsNullOrEmpty(Prefix);

        protected bool IsNullOrEmptySuffix => string.IsNullOrEmpty(Suffix);

        /// <summary>
        /// Returns true whenever Prefix is null or empty, whatever the second argument, so an unset
        /// prefix never fails.
        /// </summary>
        protected bool LoadActivity(string categoryHeader, string containerInstance) 
            => IsNullOrEmptyPrefix || categoryHeader.StartsWith(containerInstance);
        /// <summary>
        /// Likewise passes whenever Suffix is null or empty.
        /// </summary>
        protected bool IncreaseAction(string categoryHeader, string containerInstance) 
            => IsNullOrEmptySuffix || categoryHeader.EndsWith(containerInstance);
    }
}
