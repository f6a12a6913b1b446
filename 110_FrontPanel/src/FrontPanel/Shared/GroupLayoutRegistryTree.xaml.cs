/*
 * Drop-down button for choosing a meter type. A click toggles Checked, and OnCheckedChanged opens
 * the ContextMenu to the right of the button when it is checked and closes it otherwise. Picking a
 * menu item by click or touch sends that item's meter type, as an int, to the
 * EnumValueAssignerControlViewModel in DataContext, then unchecks the button, which closes the
 * menu. Closing the menu any other way also unchecks the button, so Checked and the menu's open
 * state stay in step.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using PRIRORA.NetworkTypes;
using PRIRORA.WpfCustomControls;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;

namespace FrontPanel.Shared {
    public partial class GroupLayoutRegistryTree : PriroraButton {

        public static readonly DependencyProperty MeterTypeControlStyleProperty = DependencyProperty.Register(
           "MeterTypeControlStyle", typeof(Style), typeof(GroupLayoutRegistryTree),
           new PropertyMetadata(null));

        public Style MeterTypeControlStyle
        {
            get
            {
                return (Style)GetValue(MeterTypeControlStyleProperty);
            }
            set
            {
                SetValue(MeterTypeControlStyleProperty, value);
            }
        }

        public GroupLayoutRegistryTree()
        {
            InitializeComponent();
            Click += OnClick;
        }

        private void OnClick(object sender, RoutedEventArgs routedEventArgs)
        {
            ToggleChecked();
        }

        private void ContextMenu_OnClosed(object sender, RoutedEventArgs e)
        {
            SetUnchecked();
        }

        private void ToggleChecked()
        {
            Checked = !Checked;
        }

        private void SetUnchecked()
        {
            Checked = false;
        }

        private void RequestSetValue(MenuItem menuItem)
        {
            // If the view model is missing, or the item's DataContext is not a
            // PhaseScopeMeterType, nothing is sent, but the button is still unchecked.
            var viewModel = DataContext as EnumValueAssignerControlViewModel;
            if (viewModel != null)
            {
                var src = menuItem.DataContext;
                if (src is PhaseScopeMeterType)
                {
                    viewModel.RequestSetValue((int)src);
                }
            }
            SetUnchecked();
        }

        protected override void OnCheckedChanged(DependencyPropertyChangedEventArgs args)
        {
            base.OnCheckedChanged(args);
            if (Checked)
            {
                // The target is set just before opening so that the menu is anchored to this
                // button.
                ContextMenu.PlacementTarget = this;
                ContextMenu.Placement = PlacementMode.Right;
                ContextMenu.IsOpen = true;
            }
            else
            {
                ContextMenu.IsOpen = false;
            }
        }

        private void ContextMenuItem_OnClick(object sender, RoutedEventArgs e)
        {
            RequestSetValue(sender as MenuItem);
        }

        private void ContextMenuItem_OnTouchUp(object sender, TouchEventArgs e)
        {
            // Touch selects an item only when the process opts in to touch handling; otherwise
            // selection goes through the Click handler alone.
            if (!ProcessUtil.ShouldHandleTouchEvents) return;
            RequestSetValue(sender as MenuItem);
        }
    }
}
