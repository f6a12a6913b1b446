/*
 * Drives a row of twelve colour buttons, one per LedColourType value other than NotSet, with a
 * single highlighted button that can be moved and pressed. The constructor fills the buttons in
 * enum order. Data-context changes tell the assigner's "ScrollColor" function how far it may
 * scroll. Keys, the scroll function's value and the select LED all move the shared m_selectedIndex
 * through the Scroll overloads or press the button at it through Select. Only the keyboard path,
 * Scroll(bool), reports the new index back through UpDownScroll.Send.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using PRIRORA.AssignerLib;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.GUIFramework.Assigner;
using PRIRORA.GUIUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.BrariTor.Views;

namespace PRIRORA.BrariTor.CompoundControls
{
    /// <summary>
    /// Interaction logic for ColourPicker.xaml
    /// </summary>
    public partial class ColourPicker : IConfigDetailSelector
    {
        public static readonly DependencyProperty AllowHighlightProperty =
            DependencyProperty.Register("AllowHighlight", typeof(bool),
            typeof(ColourPicker), new UIPropertyMetadata(true));

        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("ColourPicker");

        /// <summary>
        /// Index into m_buttonList of the highlighted button; starts at 0 and is shared by both
        /// Scroll overloads and Select.
        /// </summary>
        private int m_selectedIndex;
        private readonly List<ColourPickerButton> m_buttonList;
        private bool m_simpleDisplay;
        public bool SimpleDisplay
        {
            get { return m_simpleDisplay; }
            // Only true has an effect: setting it back to false does not restore the category text
            // or the outline's look.
            set
            {
                m_simpleDisplay = value;
                if (m_simpleDisplay)
                {
                    this.CategoryText.Visibility = Visibility.Collapsed;
                    this.Outline.CornerRadius = new CornerRadius(0);
                    this.Outline.Background = Brushes.Transparent;
                    this.Outline.BorderThickness = new Thickness(0);
                }
            }
        }

        public bool AllowHighlight
        {
            get
            {
                return (bool)GetValue(AllowHighlightProperty);
            }
            set
            {
                SetValue(AllowHighlightProperty, value);
            }
        }

        public ColourPicker()
        {
            int itemCount = 0;
            InitializeComponent();

            m_buttonList = new List<ColourPickerButton>();
            m_buttonList.AddRange(new ColourPickerButton[] { ColourButton1, ColourButton2, ColourButton3, 
                ColourButton4, ColourButton5, ColourButton6, ColourButton7, 
                ColourButton8, ColourButton9, ColourButton10, ColourButton11, ColourButton12 });

            // Colours go to buttons in enum order, skipping NotSet; if there are fewer colours
            // than buttons, the rest keep their default colour.
            foreach (LedColourType colour in Enum.GetValues(typeof(LedColourType)))
            {
                if (colour != LedColourType.NotSet)
                {
                    m_buttonList[itemCount].CurrentColour = colour;
                    itemCount++;
                    // Stops once all twelve buttons are filled, so any extra enum values are never
                    // shown.
                    if (itemCount >= m_buttonList.Count)
                    {
                        break;
                    }
                }
            }

            this.DataContextChanged += OnDataContextChanged;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            // Skipped in the designer, where the assigner is not used.
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                UpDownScrollFunction upDownScroll = ((IAssignerInternals)Assigner.TheAssigner).FindFunctionLocally("ScrollColor",
                    AssignerRegularity.PerConsole, 0, 0) as UpDownScrollFunction;
                if (upDownScroll == null)
                {
                    s_trace.TraceEvent(TraceEventType.Error, 0, "UserControl_Loaded: Failed to find \"ScrollColor\" function.");
                    return;
                }
                // Passes the highest index (11 for twelve buttons), not the count.
                upDownScroll.SetScrolledItemCount(m_buttonList.Count - 1);
            }
        }

        /// <summary>
        /// Clamps the position into the button range, for example -3 becomes 0 and 15 becomes 11.
        /// Unlike Scroll(bool) it does not call UpDownScroll.Send, so a position that came from the
        /// scroll function is not sent back to it.
        /// </summary>
        public void Scroll(int position)
        {
            m_buttonList[m_selectedIndex].IsHighlighted = false;
            if (m_buttonList.Count < 1)
            {
                return;
            }
            if (position < 0)
            {
                position = 0;
            }
            if (position >= m_buttonList.Count)
            {
                position = m_buttonList.Count - 1;
            }
            m_selectedIndex = position;
            m_buttonList[m_selectedIndex].IsHighlighted = true;
        }

        /// <summary>
        /// Moves one step and stops at either end without wrapping: up at index 0 stays at 0.
        /// </summary>
        public void Scroll(bool up)
        {
            m_buttonList[m_selectedIndex].IsHighlighted = false;
            if (up)
            {
                m_selectedIndex--;
                if (m_selectedIndex < 0)
                {
                    m_selectedIndex = 0;
                }
            }
            else
            {
                m_selectedIndex++;
                if (m_selectedIndex >= m_buttonList.Count)
                {
                    m_selectedIndex = m_buttonList.Count - 1;
                }
            }

            UpDownScroll.Send(m_selectedIndex);
            m_buttonList[m_selectedIndex].IsHighlighted = true;
        }

        public void Select()
        {
            m_buttonList[m_selectedIndex].Press();
        }

        private void Border_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Up || e.Key == Key.Left)
            {
                Scroll(true);
                e.Handled = true;
            }
            else if (e.Key == Key.Down || e.Key == Key.Right)
            {
                Scroll(false);
                e.Handled = true;
            }
            else if (e.Key == Key.PageUp || e.Key == Key.PageDown)
            {
                // Page keys are swallowed without moving the highlight; unlisted keys pass through
                // unhandled.
                e.Handled = true;
            }
            else if (e.Key == Key.Return)
            {
                Select();
                e.Handled = true;
            }
        }

        private void ScrollValueChanged(object sender, OutputValueChangedArgs e)
        {
            if (e.Value != null && e.Value is Double)
            {
                // The double is truncated toward zero, so 3.7 selects index 3, before Scroll(int)
                // clamps it.
                Scroll((int)(double)e.Value);
            }
        }

        private void m_selectLed_LedStateChanged(object sender, RoutedEventArgs e)
        {
            // Presses only when the LED turns on, not when it turns off.
            if (m_selectLed.LedState)
            {
                Select();
            }
        }
    }
}
