/*
 * Code-behind for a control that shows a menu of meter types and sends the chosen one to its view
 * model. A click flips Checked, and OnCheckedChanged then opens the context menu to the right of
 * the control or closes it. Closing the menu or picking an item sets Checked back to false, so the
 * next click reopens it. A picked item's PhaseScopeMeterType is passed as an int to
 * RequestSetValue on an EnumValueAssignerControlViewModel data context.
 */
using System.Windows;
using System.Windows.Controls;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;

namespace FrontPanel.Shared
{
    /// <summary>
    /// Interaction logic for MeterTypeControl.xaml
    /// </summary>
    public partial class ControlFactory
    {
        public static readonly DependencyProperty MeterTypeControlStyleProperty =
            DependencyProperty.
                Register("MeterTypeControlStyle",
                    typeof (Style),
                    typeof (ControlFactory),
                    new PropertyMetadata(null));

        public ControlFactory()
        {
            InitializeComponent();
            // The context menu does not inherit this control's DataContext through the element
            // tree, so each change is copied onto it. If no menu is set at that moment, the change
            // is not copied.
            DataContextChanged += OnDataContextChanged;
            Click += OnClick;
        }

        public Style MeterTypeControlStyle
        {
            get { return (Style) GetValue(MeterTypeControlStyleProperty); }
            set { SetValue(MeterTypeControlStyleProperty, value); }
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            ReplaceContext();
        }

        private void ReplaceContext()
        {
            var contextMenu = ContextMenu;
            if (null == contextMenu)
            {
                return;
            }
            contextMenu.DataContext = DataContext;
        }

        private void OnClick(object sender, RoutedEventArgs routedEventArgs)
        {
            ToggleContextMenu();
        }

        private void ContextMenu_OnClosed(object sender, RoutedEventArgs e)
        {
            CloseContextMenu();
        }

        private void ToggleContextMenu()
        {
            Checked = !Checked;
        }

        private void CloseContextMenu()
        {
            Checked = false;
        }

        private void DispatchValue(MenuItem mi)
        {
            var dataContext = DataContext as EnumValueAssignerControlViewModel;
            if (null != dataContext)
            {
                var miContext = mi.DataContext;
                // An item whose DataContext is not a PhaseScopeMeterType, or a data context of
                // another type, sends nothing, but the menu still closes.
                if (miContext is PhaseScopeMeterType)
                {
                    var args = (PhaseScopeMeterType)miContext;
                    dataContext.RequestSetValue((int)args);
                }
            }
            CloseContextMenu();
        }

        protected override void OnCheckedChanged(DependencyPropertyChangedEventArgs args)
        {
            base.OnCheckedChanged(args);
            if (Checked)
            {
                ContextMenu.PlacementTarget = this;
                ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Right;
                ContextMenu.IsOpen = true;
            }
            else
            {
                ContextMenu.IsOpen = false;
            }
        }

        private void ContextMenuItem_OnClick(object sender, RoutedEventArgs e)
        {
            DispatchValue(sender as MenuItem);
        }

        private void ContextMenuItem_OnTouchUp(object sender, System.Windows.Input.TouchEventArgs e)
        {
            // Touch-up only dispatches on a console, or when a console is pretended. Otherwise it
            // returns here and the item is handled by the click handler alone.
            if (!ProcessUtil.IsOnAConsole && !ProcessUtil.PretendOnAConsole)
                return;
            DispatchValue(sender as MenuItem);
        }
    }
}
