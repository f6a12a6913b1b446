using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace PRIRORA.VirtualKeyboard
{
    /// <summary>
    /// The base of the Keyboard class.
    /// </summary>
    public class KeyboardBase : UserControl
    {
        /// <summary>
        /// Identifies the InputAccepted routed event.
        /// </summary>
        public static readonly RoutedEvent InputAcceptedEvent = EventManager.RegisterRoutedEvent("InputAccepted", RoutingStrategy.Bubble,
            typeof(RoutedEventHandler), typeof(KeyboardBase));

        /// <summary>
        /// Occurs when the input is accepted.
        /// </summary>
        public event RoutedEventHandler InputAccepted
        {
            // Handlers go through the routed event system, so ancestors can also listen as the
            // event bubbles up.
            add => AddHandler(InputAcceptedEvent, value);
            remove => RemoveHandler(InputAcceptedEvent, value);
        }

        /// <summary>
        /// Evaluated lazily on each enumeration, so buttons added or removed from the visual tree
        /// are reflected; a button nested inside another button is also included.
        /// </summary>
        internal IEnumerable<KeyboardButtonBase> Buttons => this.GetVisualChildren<KeyboardButtonBase>();

        /// <summary>
        /// Initializes a new instance of the <see cref="KeyboardBase"/> class.
        /// </summary>
        public KeyboardBase()
        {
        }

        /// <summary>
        /// Raises the <see cref="InputAccepted"/> event.
        /// </summary>
        protected void RaiseInputAcceptedEvent()
        {
            // Source is set to this keyboard so handlers see the keyboard, not an inner element,
            // as the origin.
            RaiseEvent(new RoutedEventArgs(InputAcceptedEvent) { Source = this });
        }
    }
}
