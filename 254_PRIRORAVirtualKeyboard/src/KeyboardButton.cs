/*
 * Implements an on-screen key that tracks press state for mouse and touch and exposes it through
 * dependency properties such as Touched. All loaded instances share the static s_touch delegate,
 * and a touch down on one key broadcasts to it. Every other key then clears its private _touched
 * flag, so only the most recently touched key can regain Touched when a finger moves back onto it.
 * A mouse release is passed on only when the press started on the key and the pointer never left
 * it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PRIRORA.VirtualKeyboard
{
    public class KeyboardButton : Button
    {
        private delegate void TouchDelegate(KeyboardButton key);
        /// <summary>
        /// Multicast list of the OnKeyTouched handlers of every currently loaded key.
        /// </summary>
        private static TouchDelegate s_touch;

        /// <summary>
        /// Unlike Touched, this flag survives the finger leaving the key. It is cleared only on
        /// touch up or when another key is touched.
        /// </summary>
        private bool _touched;       // Whether we touch the button currently.
        private bool _mouseDown;

        public KeyboardButton()
        {
            // Each instance subscribes to the shared static delegate while it is loaded and is
            // removed from it when unloaded, so closed keys are not kept referenced.
            this.Loaded += (sender, e) =>
            {
                // Removing before adding keeps a single subscription when the element is loaded
                // more than once.
                s_touch -= this.OnKeyTouched;
                s_touch += this.OnKeyTouched;
            };
            this.Unloaded += (sender, e) => s_touch -= this.OnKeyTouched;
        }

        public static readonly DependencyProperty AlternateBackgroundProperty =
            DependencyProperty.Register("AlternateBackground", typeof(bool), typeof(KeyboardButton),
                new UIPropertyMetadata(false));

        /// <summary>
        /// Registered without metadata, so it defaults to the default value of CapsLockState.
        /// </summary>
        public static readonly DependencyProperty CapsLockStatusProperty =
            DependencyProperty.Register("CapsLockStatus", typeof(CapsLockState), typeof(KeyboardButton));

        public static readonly DependencyProperty CheckedProperty =
            DependencyProperty.Register("Checked", typeof(bool), typeof(KeyboardButton),
                new UIPropertyMetadata(false));

        /// <summary>
        /// Visual pressed state: cleared when the finger leaves and restored by OnTouchMove while
        /// _touched holds.
        /// </summary>
        public static readonly DependencyProperty TouchedProperty =
            DependencyProperty.Register("Touched", typeof(bool), typeof(KeyboardButton),
                new UIPropertyMetadata(false));

        /// <summary>
        /// Any key other than the one just touched forgets its touch, so a finger sliding over it
        /// later cannot light it.
        /// </summary>
        private void OnKeyTouched(KeyboardButton key)
        {
            if (key != this)
            {
                this._touched = false;
            }
        }

        #region Touch and Mouse Event Handle
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            // Marks a press begun on this key. OnMouseLeave clears it, so a drag off the key and
            // back does not count as a press.
            this._mouseDown = true;
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            // Turn off mouse down when off the button.
            this._mouseDown = false;
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            // Handle the event here.
            if (this._mouseDown)
            {
                // Mark it off.
                this._mouseDown = false;
                // Mark it as not handled.
                e.Handled = false;
                return;
            }
            // Markt it as handled if the current is not on mouse down state.
            e.Handled = true;
        }

        protected override void OnTouchDown(TouchEventArgs e)
        {
            base.OnTouchDown(e);
            this._touched = true;
            // Broadcast before Touched is set, so every other key drops its _touched flag first.
            s_touch(this);
            this.Touched = true;
        }

        protected override void OnTouchLeave(TouchEventArgs e)
        {
            base.OnTouchLeave(e);
            this.Touched = false;
        }

        protected override void OnTouchUp(TouchEventArgs e)
        {
            base.OnTouchUp(e);
            // True here only if the finger is on the key at release, either never having left or
            // having slid back.
            if (this.Touched)
            {
                // Turn off touched when up.
                this.Touched = false;
            }
            else
            {
                // Prevent from mouse down, etc.
                e.Handled = true;
            }


            this._touched = false;
        }

        protected override void OnTouchMove(TouchEventArgs e)
        {
            base.OnTouchMove(e);
            // Both flags are needed: _touched proves the touch began on this key, so sliding onto
            // it from another key does not press it.
            if (this._touched && !this.Touched)
            {
                // Touch back when touch the button again.
                this.Touched = true;
            }
        }
        #endregion

        public bool AlternateBackground
        {
            get
            {
                return (bool)this.GetValue(AlternateBackgroundProperty);
            }
            set
            {
                this.SetValue(AlternateBackgroundProperty, value);
            }
        }

        public CapsLockState CapsLockStatus
        {
            get
            {
                return (CapsLockState)this.GetValue(CapsLockStatusProperty);
            }
            set
            {
                this.SetValue(CapsLockStatusProperty, value);
            }
        }

        public bool Checked
        {
            get
            {
                return (bool)this.GetValue(CheckedProperty);
            }
            set
            {
                this.SetValue(CheckedProperty, value);
            }
        }

        public bool Touched
        {
            get
            {
                return (bool)this.GetValue(TouchedProperty);
            }
            set
            {
                this.SetValue(TouchedProperty, value);
            }
        }
    }
}
