using System;
using PRIRORA.NetworkTypes;

namespace PRIRORA.UIFramework.Assigner
{
    /// <summary>
    /// A text field on a function: shows the text that the function displays, and sends the text
    /// typed into it when the input is submitted.
    /// </summary>
    public class ValueDisplayStringViewModel : AssignerControlViewModel
    {
        private string inputText = string.Empty;

        /// <summary>
        /// The text in the field: the function's displayed text until the user types over it.
        /// </summary>
        public string InputText
        {
            get { return inputText; }
            set
            {
                if (value == inputText)
                    return;
                inputText = value;
                OnPropertyChanged(nameof(InputText));
                InputTextChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Raised after <see cref="InputText"/> changes.
        /// </summary>
        public event EventHandler InputTextChanged;

        /// <summary>
        /// Sends the text in the field to the function as its new value.
        /// </summary>
        public void SubmitInput()
        {
            if (EventAssignerControl == null)
                return;
            EventAssignerControl.Send(new TextValueEventArgs(InputText ?? string.Empty));
        }

        protected override void HandleDisplay(ValueEventArgs valueEventArgs)
        {
            if (valueEventArgs is TextValueEventArgs textArgs)
                InputText = textArgs.TxtValue ?? string.Empty;
        }
    }
}
