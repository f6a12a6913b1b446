/*
 * Code-behind for a control whose context menu offers peak hold times and a reset entry. It uses
 * the same toggle pattern as the meter type control: a click flips Checked, OnCheckedChanged opens
 * or closes the menu, and closing or choosing an item sets Checked back to false. When the data
 * context is a PhaseScopeBasicFrontPanelVm, the menu gets its PeakHoldInput and its PeakHoldReset
 * is kept for the reset entry. A chosen PhaseScopePeakHoldTime is sent as an int through
 * RequestSetValue, and the item headed "RESET" calls SendPress.
 */
using System.Windows;
using System.Windows.Controls;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;
using PRIRORA.Effects.ViewModels.Tools.PhaseScope;

namespace FrontPanel.Shared
{
    /// <summary>
    /// Interaction logic for PeakHoldTimeControl.xaml
    /// </summary>
    public partial class WindowSerializer
    {
        #region Private

        /// <summary>
        /// Set on each DataContext change that finds a context menu. It becomes null when the new
        /// context is not a PhaseScopeBasicFrontPanelVm, while the menu's DataContext and _resetVm
        /// keep their earlier values.
        /// </summary>
        private PhaseScopeBasicFrontPanelVm _vm;
        private LedSwitchAssignerControlViewModel _resetVm;

        #endregion

        public static readonly DependencyProperty PeakHoldTimeControlStyleProperty =
            DependencyProperty.Register("PeakHoldTimeControlStyle",
                typeof(Style),
                typeof(WindowSerializer),
                new PropertyMetadata(null));

        public WindowSerializer()
        {
            InitializeComponent();
            DataContextChanged += OnDataContextChanged;
            Click += OnClick;
        }

        public Style PeakHoldTimeControlStyle
        {
            get { return (Style)GetValue(PeakHoldTimeControlStyleProperty); }
            set { SetValue(PeakHoldTimeControlStyleProperty, value); }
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
            _vm = DataContext as PhaseScopeBasicFrontPanelVm;
            if (null == _vm)
            {
                return;
            }
            contextMenu.DataContext = _vm.PeakHoldInput;
            _resetVm = _vm.PeakHoldReset;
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

        /// <summary>
        /// Does nothing but close the menu while no view model is set; the menu is closed
        /// afterwards in every case.
        /// </summary>
        private void DispatchValue(MenuItem mi)
        {
            var vm = _vm != null ? _vm.PeakHoldInput : null;
            if (null != vm)
            {
                var miContext = mi.DataContext;
                // Enum-valued items are checked first. Any other item counts as reset only when
                // its Header text is exactly "RESET", compared ordinally and case-sensitively, so
                // other items send nothing.
                if (miContext is PhaseScopePeakHoldTime)
                {
                    var args = (PhaseScopePeakHoldTime)miContext;
                    vm.RequestSetValue((int)args);
                }
                else if (mi.Header.ToString().Equals("RESET"))
                {
                    _resetVm.SendPress();
                }
            }
            CloseContextMenu();
        }

        protected override void OnCheckedChanged(DependencyPropertyChangedEventArgs args)
        {
            base.OnCheckedChanged(args);
            if (Checked)
            {
                // Opening places the menu to the right of this control.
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
            // On a non-console machine touch-up does nothing here, leaving selection to the click
            // handler.
            if (!ProcessUtil.IsOnAConsole && !ProcessUtil.PretendOnAConsole)
                return;
            DispatchValue(sender as MenuItem);
        }
    }
}
