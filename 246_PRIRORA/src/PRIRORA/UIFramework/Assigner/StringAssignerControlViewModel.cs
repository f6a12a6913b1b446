using System;
using PRIRORA.NetworkTypes;

namespace PRIRORA.UIFramework.Assigner
{
    /// <summary>
    /// A text: shows the string that its function displays.
    /// </summary>
    public class StringAssignerControlViewModel : AssignerControlViewModel
    {
        private string stringValue = string.Empty;

        public string StringValue
        {
            get { return stringValue; }
            private set
            {
                if (value == stringValue)
                    return;
                stringValue = value;
                OnPropertyChanged(nameof(StringValue));
            }
        }

        public event EventHandler<TextValueEventArgs> StringDisplayChanged;

        /// <summary>
        /// Sends the string to the function as its new value; nothing before the control is built.
        /// </summary>
        public void Send(string value)
        {
            EventAssignerControl?.Send(new TextValueEventArgs(value ?? string.Empty));
        }

        protected override void HandleDisplay(ValueEventArgs valueEventArgs)
        {
            if (valueEventArgs is TextValueEventArgs textArgs)
            {
                StringValue = textArgs.TxtValue ?? string.Empty;
                StringDisplayChanged?.Invoke(this, textArgs);
            }
        }
    }
}
