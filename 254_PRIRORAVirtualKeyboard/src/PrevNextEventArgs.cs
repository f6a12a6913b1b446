using System;

namespace PRIRORA.VirtualKeyboard
{
    /// <summary>
    /// Represents <see cref="EventArgs"/> for the event when a custom prev button was triggered
    /// </summary>
    public class PrevNextEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets the text box before the click
        /// </summary>
        private IHasPrevNext _previousOrNextTextBox;

        /// <summary>
        /// The class only carries the text box; nothing here checks it for null.
        /// </summary>
        public IHasPrevNext PreviousOrNextTextBox { get => _previousOrNextTextBox; set => _previousOrNextTextBox = value; }
    }
}
