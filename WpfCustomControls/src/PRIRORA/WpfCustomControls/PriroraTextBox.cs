using System.Collections.Generic;
using System.Windows.Controls;

namespace PRIRORA.WpfCustomControls
{
    /// <summary>
    /// The screens' text box, which their styles and handlers pick out by its type.
    /// </summary>
    public class PriroraTextBox : TextBox
    {
        /// <summary>
        /// Set while the virtual keyboard edits this box, so that the background leaves its text alone.
        /// </summary>
        public bool EditInProgress { get; set; }

        /// <summary>
        /// Whether a click may open the virtual keyboard on this box: not when it is read-only or disabled.
        /// </summary>
        public bool Editable => !IsReadOnly && IsEnabled;

        /// <summary>
        /// Validation rules the box's owner adds beside those of its text binding.
        /// </summary>
        public List<ValidationRule> AdditionalValidationRules { get; set; }

        public IEnumerable<ValidationRule> GetAllAdditionalValidationRules()
        {
            return AdditionalValidationRules ?? new List<ValidationRule>();
        }
    }
}
