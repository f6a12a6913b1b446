using PRIRORA.WpfCustomControls;
using System.Windows;
using System.Windows.Controls;

namespace PRIRORA.VirtualKeyboard
{
    /// <summary>
    /// Base class for the buttons of the keyboard.
    /// </summary>
    public abstract class KeyboardButtonBase : PriroraButton
    {
        /// <summary>
        /// Triggers sending the button's key.
        /// </summary>
        public abstract void SendKey();

        /// <summary>
        /// Initializes a new instance of the <see cref="KeyboardButtonBase"/> class.
        /// </summary>
        protected KeyboardButtonBase()
        {
            // Every click sends the key; derived classes only decide what SendKey does.
            Click += (sender, args) => { SendKey(); };
        }
    }
}
