/*
 * Shows a button that, when clicked, opens a touch context menu of colour choices made from every
 * LedColourType value except NotSet. When the template loads, the picker buttons it defines are
 * looked up and given colours and names. The first time the control is visible, those buttons are
 * moved out of the template grid and into the menu. CurrentColour follows the view model's
 * MainColour through a two-way binding.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.WpfCustomControls;


namespace PRIRORA.GUIFramework.Assigner
{
    public partial class ColourPopupButtonView : ButtonView
    {
        /// <summary>
        /// With StaysOpen false the menu closes by itself when the user clicks elsewhere, which
        /// raises Closed and detaches it again.
        /// </summary>
        readonly TouchContextMenu _colourMenu = new TouchContextMenu { StaysOpen = false };

        private const int NumButtons = 12;
        private List<ColourPickerButton> _colourPickerButtons;
        private bool _buttonsMoved;


        public ColourPopupButtonView()
        {
            InitializeComponent();

            DataContext = new LedSwitchAssignerControlViewModel();
            //Tell the parents
            SetOneWayToSourceBinding(InputValidProperty, "InputValid");
            SetOneWayToSourceBinding(OutputValidProperty, "OutputValid");
            SetTwoWayBinding(CurrentColourProperty, "MainColour");

            _colourMenu.Closed += ContextMenu_Closed;
        }

        public static readonly DependencyProperty CurrentColourProperty = DependencyProperty.Register(
            "CurrentColour", typeof(LedColourType), typeof(ColourPopupButtonView),
            new FrameworkPropertyMetadata(LedColourType.NotSet));

        public LedColourType CurrentColour
        {
            get { return (LedColourType)GetValue(CurrentColourProperty); }
            set { SetValue(CurrentColourProperty, value); }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The menu is attached only while it is open, and ContextMenu_Closed clears it, so a
            // right-click on the control does not open it outside of a button click.
            ContextMenu = _colourMenu;
            _colourMenu.PlacementTarget = this;
            _colourMenu.Placement = PlacementMode.Right;
            ContextMenu.IsOpen = true;
        }

        private void ContextMenu_Closed(object sender, RoutedEventArgs e)
        {
            ContextMenu = null;
        }

        private void menuItem_Click(object sender, RoutedEventArgs e)
        {
            _colourMenu.IsOpen = false;
        }

        private void ColorPopup_Loaded(object sender, RoutedEventArgs e)
        {
            // The template must contain m_button1 to m_button12; a missing name gives a null
            // entry, and the loop below then fails on it.
            _colourPickerButtons =
                Enumerable.Range(1, NumButtons)
                    .Select(GetButtonName)
                    .Select(FindColourPickerButton)
                    .ToList();
            // Colours are taken in the order Enum.GetValues returns them; if fewer than NumButtons
            // are valid, the remaining buttons keep their default colour and name.
            var i = 0;
            //Find valid colours and apply them to a ColourPickerButton up to a maximum of NumButtons.
            foreach (var item in Enum.GetValues(typeof (LedColourType)).Cast<LedColourType>()
                    .Where(IsValidColour))
            {
                _colourPickerButtons[i].CurrentColour = item;
                _colourPickerButtons[i].CtrlName = "ColorPicker" + (i+1);
                i++;
                if (i >= NumButtons) break;
            }
            // Called directly because the control may already be visible when it loads, and then
            // no later visibility change would move the buttons.
            ColorPopup_IsVisibleChanged(this, default(DependencyPropertyChangedEventArgs));
        }

        private void ColorPopup_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {

            // Runs at most once, and only after Loaded has filled the list and while the control
            // is visible.
            if (_buttonsMoved || !IsVisible || _colourPickerButtons == null) return;
            foreach (var b in _colourPickerButtons)
            { 
                ((Grid)Template.FindName("PART_ColourPickerButtonsGrid", this)).Children.Remove(b);
                _colourMenu.Items.Add(b);
            }
            _buttonsMoved = true;
        }

        static string GetButtonName(int buttonNumber)
        {
            return "m_button" + buttonNumber;
        }

        ColourPickerButton FindColourPickerButton(string buttonName)
        {
            return (ColourPickerButton)Template.FindName(buttonName, this);
        }

        /// <summary>
        /// NotSet is the default of CurrentColour and means no colour is chosen, so it is never
        /// offered as a choice.
        /// </summary>
        static bool IsValidColour(LedColourType colour)
        {
            return colour != LedColourType.NotSet;
        }
    }
}
