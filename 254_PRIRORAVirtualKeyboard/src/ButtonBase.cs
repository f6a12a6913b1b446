/*
 * Implements an on-screen key that turns a press into key input for the attached text and password
 * elements. Each button holds a list of layouts and shows the label of the current one. Its
 * layouts can also switch the current layout of every sibling key. A press is handled in two
 * steps: mouse or touch down marks the key as pushed, and release runs ProcessKeyEvent.
 * ProcessKeyEvent calls Exit to toggle sticky layouts, switch layouts and send the key through
 * SendKeys, then clears the pushed and handled state. While the key is pushed or toggled, Modifier
 * exposes the current layout's modifier keys.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Input;
using PRIRORA.Severity;

namespace PRIRORA.VirtualKeyboard
{
    public class ButtonBase : Button
    {
        /// <summary>
        /// Each instance gets its own collection in place of the metadata default, and it
        /// subscribes to that collection so that layouts added later refresh the label. Focusable
        /// is false so clicking the key does not take keyboard focus from the element that has it.
        /// </summary>
        public ButtonBase()
        {
            this.Layouts = new FreezableCollection<KeyboardButtonLayout>();
            this.Layouts.CollectionChanged += this.KeyboardButton_CollectionChanged;
            this.Focusable = false;
        }

        // ReSharper disable once InconsistentNaming
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("VirtualKeyboard.ButtonBase", true);

        #region Pressed hook methods
        private static readonly TimeSpan s_keyPressDelay = TimeSpan.FromMilliseconds(100);
        private static readonly TimeSpan s_keyRepeatDelay = TimeSpan.FromMilliseconds(30);
        #endregion

        /// <summary>
        /// When this is true at release, ProcessKeyEvent skips Exit. It is reset to false after
        /// every release, so it suppresses only one press.
        /// </summary>
        public static readonly DependencyProperty HandledProperty =
            DependencyProperty.Register("Handled", typeof(bool), typeof(ButtonBase),
                new UIPropertyMetadata(false));

        public bool Handled
        {
            get
            {
                return (bool)this.GetValue(HandledProperty);
            }
            set
            {
                this.SetValue(HandledProperty, value);
            }
        }

        /// <summary>
        /// Makes Exit send HeldKey instead of Key. Sending still happens only when Key is
        /// non-empty, whichever of the two is chosen.
        /// </summary>
        public static readonly DependencyProperty UseHeldProperty =
            DependencyProperty.Register("UseHeld", typeof(bool), typeof(ButtonBase),
                new UIPropertyMetadata(false));

        public bool UseHeld
        {
            get
            {
                return (bool)this.GetValue(UseHeldProperty);
            }
            set
            {
                this.SetValue(UseHeldProperty, value);
            }
        }


        #region Layout and Modifiers

        /// <summary>
        /// Index into Layouts, written only by the CurrentLayout setter, which falls back to
        /// DefaultLayout for out-of-range values.
        /// </summary>
        private int m_currentLayout = 0;
        /// <summary>
        /// Latched state of a sticky key, written only while the current layout is Sticky.
        /// </summary>
        private bool m_toggle;
        /// <summary>
        /// True from press until the release that runs ProcessKeyEvent.
        /// </summary>
        private bool m_push;

        /// <summary>
        /// Replacing the collection refreshes the label. The constructor assigns a fresh collection
        /// to every button, so the metadata default instance is not the one a new button uses.
        /// </summary>
        public static readonly DependencyProperty LayoutsProperty =
            DependencyProperty.Register("Layouts", typeof(FreezableCollection<KeyboardButtonLayout>),
            typeof(ButtonBase), new UIPropertyMetadata(new FreezableCollection<KeyboardButtonLayout>(),
                new PropertyChangedCallback(delegate(DependencyObject obj, DependencyPropertyChangedEventArgs args)
                {
                    var button = (ButtonBase)obj;
                    button.UpdateButtonContent();
                })));

        /// <summary>
        /// A change refreshes the label but does not move m_currentLayout. The value only takes
        /// effect the next time CurrentLayout is set to an out-of-range index.
        /// </summary>
        public static readonly DependencyProperty DefaultLayoutProperty =
            DependencyProperty.Register("DefaultLayout", typeof(int), typeof(ButtonBase),
            new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.AffectsRender,
                new PropertyChangedCallback(delegate(DependencyObject obj, DependencyPropertyChangedEventArgs args)
                {
                    var button = (ButtonBase)obj;
                    button.UpdateButtonContent();
                })));

        /// <summary>
        /// Gets or sets a collection of <see cref="KeyboardButtonLayout"/> showned by this button.
        /// </summary>
        public FreezableCollection<KeyboardButtonLayout> Layouts
        {
            get
            {
                return (FreezableCollection<KeyboardButtonLayout>)this.GetValue(LayoutsProperty);
            }
            set
            {
                this.SetValue(LayoutsProperty, value);
            }
        }

        public int DefaultLayout
        {
            get
            {
                return (int)this.GetValue(DefaultLayoutProperty);
            }
            set
            {
                this.SetValue(DefaultLayoutProperty, value);
            }
        }

        /// <summary>
        /// Shows the current layout's label, mapping the markers _c_l and _c_r to the two braces.
        /// An index outside Layouts, for example with an empty collection, leaves Content as it
        /// was.
        /// </summary>
        private void UpdateButtonContent()
        {
            if (this.m_currentLayout >= 0 && this.m_currentLayout < this.Layouts.Count)
            {
                string label = this.Layouts[this.m_currentLayout].Label;
                if (label == "_c_l")
                {
                    this.Content = "{";
                    return;
                }
                if (label == "_c_r")
                {
                    this.Content = "}";
                    return;
                }
                this.Content = label;
            }
        }

        /// <summary>
        /// Gets or sets the index of the current layout.
        /// </summary>
        /// <remarks>
        /// This also changes the content of the buttons.
        /// </remarks>
        public int CurrentLayout
        {
            get
            {
                return this.m_currentLayout;
            }
            set
            {
                // Example: with three layouts, setting 5 or -1 stores DefaultLayout instead.
                // DefaultLayout is not range-checked here, so UpdateButtonContent may then leave
                // Content unchanged.
                if (value < 0 || value >= this.Layouts.Count)
                {
                    this.m_currentLayout = this.DefaultLayout;
                }
                else
                {
                    this.m_currentLayout = value;
                }
                this.UpdateButtonContent();
            }
        }

        public static readonly DependencyProperty CheckedProperty =
            DependencyProperty.Register("Checked", typeof(bool), typeof(ButtonBase),
                new UIPropertyMetadata(false));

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

        #endregion

        #region Text input

        private UIElement m_input;
        private UIElement m_pInput;

        internal UIElement Input
        {
            get
            {
                return this.m_input;
            }
            set
            {
                this.m_input = value;
            }
        }

        internal UIElement PasswordInput
        {
            get
            {
                return this.m_pInput;
            }
            set
            {
                this.m_pInput = value;
            }
        }

        #endregion

        /// <summary>
        /// Reads as false on a non-sticky layout even if m_toggle was latched on a sticky one.
        /// Writes are dropped unless the current layout is Sticky.
        /// </summary>
        private bool Toggled
        {
            get
            {
                return this.Layouts[this.CurrentLayout].Sticky && this.m_toggle;
            }
            set
            {
                if (this.Layouts[this.CurrentLayout].Sticky)
                {
                    this.m_toggle = value;
                }
            }
        }

        private bool Pushed
        {
            get
            {
                return this.m_push;
            }
            set
            {
                this.m_push = value;
            }
        }

        private bool m_cancelKey;
        internal bool CancelKey
        {
            get
            {
                return this.m_cancelKey;
            }
            set
            {
                this.m_cancelKey = value;
            }
        }

        /// <summary>
        /// Reported only while the key is held down or latched; otherwise it is None.
        /// </summary>
        public ModifierKeys Modifier
        {
            get
            {
                if (this.Pushed || this.Toggled)
                {
                    return this.Layouts[this.CurrentLayout].Modifier;
                }
                else
                {
                    return ModifierKeys.None;
                }
            }
        }

        /// <summary>
        /// Only additions are hooked, so each added layout's property changes refresh the label.
        /// </summary>
        private void KeyboardButton_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
            {
                foreach (KeyboardButtonLayout layout in e.NewItems)
                {
                    layout.PropertyChanged += this.layout_PropertyChanged;
                }
            }
        }

        private void PrepareKeyEvent()
        {
            this.Pushed = true;
        }

        private void ProcessKeyEvent()
        {
            // CancelKey or Handled skips the key action, but the shift cancel and the state reset
            // below still run.
            if (!this.CancelKey && !this.Handled)
            {
                this.Exit();
            }

            if (this.Layouts.Count > 1)
            {
                // The static callback is read once into a local, so the null check and the call
                // use the same delegate.
                var cancelShift = CommonKeyboard.CancelShiftCallback;
                if (cancelShift != null)
                {
                    cancelShift();
                }
            }

            this.Pushed = false;
            this.Handled = false;
        }

        private void layout_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.UpdateButtonContent();
        }

        /// <summary>
        /// Uses the preview event and leaves it unhandled so the Button's own press handling still
        /// runs.
        /// </summary>
        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);
            this.PrepareKeyEvent();
            e.Handled = false;
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            // Releasing after dragging the pointer off the key does not run the key action.
            if (this.IsMouseOver)
            {
                this.ProcessKeyEvent();
            }
            e.Handled = true;
        }

        protected override void OnTouchDown(TouchEventArgs e)
        {
            base.OnTouchDown(e);
            this.PrepareKeyEvent();
            e.Handled = true;
        }

        protected override void OnTouchUp(TouchEventArgs e)
        {
            base.OnTouchUp(e);
            // Unlike the mouse path, release runs the key action without checking that the touch
            // is still over the key.
            this.ProcessKeyEvent();
        }

        /// <summary>
        /// Order matters here. The sticky toggle runs before the layout switch because Toggled
        /// reads the current layout. The layout captured first is the one whose key is sent, even
        /// after the siblings, this button included, switch layouts. Any exception is caught and
        /// traced as a warning carrying only its message.
        /// </summary>
        internal void Exit()
        {
            try
            {
                if (this.Layouts.Count > 0)
                {
                    KeyboardButtonLayout layout = this.Layouts[this.CurrentLayout];

                    if (layout.Sticky)
                    {
                        this.Toggled = !this.Toggled;
                    }

                    //Try to change layout
                    if (layout.ChangeLayout >= 0)
                    {
                        // Applies ChangeLayout to every ButtonBase directly under this button's
                        // logical parent. Each one clamps the index to its own layout count
                        // through the CurrentLayout setter.
                        foreach (var child in LogicalTreeHelper.GetChildren(this.Parent))
                        {
                            if (child is ButtonBase)
                            {
                                ((ButtonBase)child).CurrentLayout = layout.ChangeLayout;
                            }
                        }
                    }

                    //Try sending key
                    if (this.Input != null && !string.IsNullOrEmpty(layout.Key))
                    {
                        s_trace.TraceEvent(TraceEventType.Information, 0, "Send key: {0} To TextBox Input.", layout.Key);
                        SendKeys.Send(this.Input, this.UseHeld ? layout.HeldKey : layout.Key, layout.Modifier);
                    }

                    // If both targets are set, each receives the same key and modifier.
                    if (this.PasswordInput != null && !string.IsNullOrEmpty(layout.Key))
                    {
                        s_trace.TraceEvent(TraceEventType.Information, 0, "Send key To Password Input.");
                        SendKeys.Send(this.PasswordInput, this.UseHeld ? layout.HeldKey : layout.Key, layout.Modifier);
                    }
                }
            }
            catch (Exception ex)
            {
                s_trace.TraceEvent(TraceEventType.Warning, 0, ex.Message);
            }
        }
    }
}
