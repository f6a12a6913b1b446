namespace PRIRORA.SetupMenu.ViewModels.Live.DawControl
{
    using System;

    using UIFramework;

    using NetworkTypes;

    /// <summary>
    /// A button of a row that tells its presses apart by its index (the DAW setup page's transport
    /// master selectors): it raises PressedEvent when pressed, and shows a tick and a colour.
    /// </summary>
    public class IndexedButtonViewModel : ViewModel
    {
        private readonly int buttonIndex;

        private bool isChecked;

        private LedColourType colour;

        public IndexedButtonViewModel(int buttonIndex)
        {
            this.buttonIndex = buttonIndex;
        }

        /// <summary>
        /// Raised, with this button as sender, when the button is pressed.
        /// </summary>
        public event EventHandler PressedEvent;

        public int ButtonIndex
        {
            get { return buttonIndex; }
        }

        public bool Checked
        {
            get { return isChecked; }
            set
            {
                isChecked = value;
                OnPropertyChanged(nameof(Checked));
            }
        }

        public LedColourType Colour
        {
            get { return colour; }
            set
            {
                colour = value;
                OnPropertyChanged(nameof(Colour));
            }
        }

        /// <summary>
        /// The button was pressed.
        /// </summary>
        public void Press()
        {
            PressedEvent?.Invoke(this, EventArgs.Empty);
        }
    }
}
