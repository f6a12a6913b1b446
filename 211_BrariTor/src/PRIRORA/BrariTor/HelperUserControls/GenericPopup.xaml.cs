/*
 * A WPF control that stands in for a drop-down list. Display builds one button per value inside
 * the comboSelection panel, positions the control with its margin and shows it. Clicking a value
 * button raises SelectionChanged with that button as the source and then hides the control. The
 * close button hides the control and raises Closed. Each button's Tag holds the original value, so
 * handlers take the selected object from the event source.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using PRIRORA.WpfCustomControls;

namespace PRIRORA.BrariTor.HelperUserControls
{
    public partial class GenericPopup : UserControl
    {
        #region Fields

        private Object m_Caller;

        #endregion

        #region Constructor
        /// <summary>
        /// Default (empty) constructor
        /// </summary>
        public GenericPopup()
        {
            InitializeComponent();
        }
        #endregion

        #region Properties

        /// <summary>
        /// Get and Set the owner of this control, that is to saythe object in charge
        /// of recieving the events raised by this class
        /// </summary>
        public Object Caller
        {
            get
            {
                return m_Caller;
            }
            set
            {
                m_Caller = value;
            }
        }
        #endregion

        #region Private methods: event handlers

        private void m_closeButton_Click(object sender, RoutedEventArgs e)
        {
            this.Visibility = System.Windows.Visibility.Hidden;
            RaiseClosedEvent();
            
        }

        /// <summary>
        /// This is the touch version of the close-button click handler and does the same thing: it
        /// hides the control first, then raises Closed.
        /// </summary>
        private void m_closeButton_TouchUp(object sender, TouchEventArgs e)
        {
            this.Visibility = System.Windows.Visibility.Hidden;
            RaiseClosedEvent();
        }
        
        #endregion

        #region Internal methods
        /// <summary>
        /// Display the "popup" with the given items.
        /// Will basically replace any ComboBox ...
        /// </summary>
        /// <param name="location">location on screen</param>
        /// <param name="values"></param>
        public void Display(Point location,List<object> values)
        {
            
            // Old buttons are cleared before the empty check, so a null or empty list leaves an
            // empty panel and a hidden control.
            comboSelection.Children.Clear();
            if (values == null || values.Count == 0)
            {
                this.Visibility = System.Windows.Visibility.Hidden;
                return;
            }
            this.Width = 0;
            this.Height = 0;

            // Only the left and top margins are set, so location is an offset inside the parent's
            // layout area.
            this.Margin = new Thickness(location.X, location.Y, 0, 0);
            PriroraButton button = null;
            foreach (object value in values)
            {
                button = new PriroraButton();

                comboSelection.Children.Add(button);
                // Content shows the value's string form, while Tag keeps the object itself for
                // SelectionChanged handlers.
                button.Content = value.ToString();
                button.Height = 40;
                button.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                button.FontSize = FontSize;
                button.FontFamily = FontFamily;
                button.Tag = value;
                button.Focusable = false;
                button.Click += button_Click;

            }
            // Each row takes 42 units, which is the 40-unit button height plus 2. The panel's top
            // and bottom margins are added to that. For example, 3 values with margins of 5 and 5
            // give 126 + 10 = 136.
            this.Height = 42*values.Count + comboSelection.Margin.Top + comboSelection.Margin.Bottom;
            this.Visibility = System.Windows.Visibility.Visible;
        }

        void button_Click(object sender, RoutedEventArgs e)
        {
            // The event is raised while the control is still visible, and hiding comes after the
            // handlers have run.
            RaiseSelectionChangedEvent(sender);
            this.Visibility = System.Windows.Visibility.Hidden; 
        }

        #endregion

        #region Notifications

        /// <summary>
        /// Because the routing strategy is Direct, only handlers attached to this control receive
        /// the event. It does not bubble to the parents.
        /// </summary>
        public static readonly RoutedEvent SelectionChangedEvent = EventManager.RegisterRoutedEvent("SelectionChanged", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(GenericPopup));
        public event RoutedEventHandler SelectionChanged
        {
            add { AddHandler(SelectionChangedEvent, value); }
            remove { RemoveHandler(SelectionChangedEvent, value); }
        }
        public void RaiseSelectionChangedEvent(Object sender)
        {
            // The clicked button becomes the event's source, so handlers read its Tag to get the
            // chosen value.
            RoutedEventArgs newEventArgs = new RoutedEventArgs(SelectionChangedEvent, sender);
            RaiseEvent(newEventArgs);
        }

        public static readonly RoutedEvent ClosedEvent = EventManager.RegisterRoutedEvent("Closed", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(GenericPopup));
        public event RoutedEventHandler Closed
        {
            add
            {
                AddHandler(ClosedEvent, value);
            }

            remove
            {
                RemoveHandler(ClosedEvent, value);
            }
        }

        public void RaiseClosedEvent()
        {
            // No source is given here, so RaiseEvent makes this control the source.
            RoutedEventArgs newEventArgs = new RoutedEventArgs(ClosedEvent);
            RaiseEvent(newEventArgs);
        }
        #endregion
    }
}
