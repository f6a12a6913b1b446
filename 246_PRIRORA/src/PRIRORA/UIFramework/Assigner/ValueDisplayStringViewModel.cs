using System;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;

namespace PRIRORA.UIFramework.Assigner
{
    /// <summary>
    /// A text field on a function: shows the text that the function displays, and sends the text
    /// typed into it when the input is submitted.
    /// </summary>
    public class ValueDisplayStringViewModel : AssignerControlViewModel
    {
        /// <summary>No control is registered, so the generator keeps no state to dispose.</summary>
        private static readonly ValueDisplayStringGenerator DisplayStringGenerator = new ValueDisplayStringGenerator(null);

        private string inputText = string.Empty;
        private PrepareEventArgs lastPrepare;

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
        /// Whether the text of a displayed value (other than a text) carries its units; true unless set.
        /// </summary>
        public bool InputTextIncludesUnits { get; set; } = true;

        /// <summary>
        /// Sends the text in the field to the function as its new value.
        /// </summary>
        public void SubmitInput()
        {
            if (EventAssignerControl == null)
                return;
            EventAssignerControl.Send(new TextValueEventArgs(InputText ?? string.Empty));
        }

        /// <summary>
        /// Gives the function back its default text: sends an empty name in the Default edit state, so a
        /// name function shows the name it makes itself again (the sound object name, "OSC Channel n").
        /// </summary>
        public void ResetTextToDefault()
        {
            if (EventAssignerControl == null)
                return;
            EventAssignerControl.Send(new NameValueEventArgs(NameEditStatus.Default, string.Empty));
        }

        protected override void HandlePrepare(PrepareEventArgs prepareEventArgs)
        {
            lastPrepare = prepareEventArgs;
        }

        protected override void HandleDisplay(ValueEventArgs valueEventArgs)
        {
            if (valueEventArgs is TextValueEventArgs textArgs)
                InputText = textArgs.TxtValue ?? string.Empty;
            else
            {
                // A value shown for input: as the function's prepare formats it, with or without its units.
                var text = DisplayStringGenerator.BuildValueDisplayString(valueEventArgs, lastPrepare, displaySuitableForInputDesired: true);
                InputText = (InputTextIncludesUnits ? text.ToString() : text.Value) ?? string.Empty;
            }
        }
    }
}
