/*
 * Drop-down button for the phase scope peak hold time. A click toggles Checked, Checked opens or
 * closes the ContextMenu to the right, and closing the menu unchecks the button. The
 * PhaseScopeBasicFrontPanelVm is cached from DataContext on each change and handles the menu
 * choices. An item whose DataContext is a PhaseScopePeakHoldTime sends that time as an int to
 * PeakHoldInput, and an item headed RESET presses PeakHoldReset.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.ViewModel.Effects.Tools.PhaseScope;
using PRIRORA.WpfCustomControls;
using PRIRORA.UtilsLib;

namespace FrontPanel.Shared {
    public partial class PageSiteRegistryTree : PriroraButton 
    {
        /// <summary>
        /// Null whenever DataContext is not a PhaseScopeBasicFrontPanelVm, and refreshed by
        /// OnDataContextChanged.
        /// </summary>
        PhaseScopeBasicFrontPanelVm _vm;

        public static readonly DependencyProperty PeakHoldTimeControlStyleProperty = DependencyProperty.Register(
           "PeakHoldTimeControlStyle", typeof(Style), typeof(PageSiteRegistryTree),
           new PropertyMetadata(null));

        public Style PeakHoldTimeControlStyle
        {
            get
            {
                return (Style)GetValue(PeakHoldTimeControlStyleProperty);
            }
            set
            {
                SetValue(PeakHoldTimeControlStyleProperty, value);
            }
        }

        public PageSiteRegistryTree()
        {
            InitializeComponent();
            DataContextChanged += OnDataContextChanged;
            Click += OnClick;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            _vm = DataContext as PhaseScopeBasicFrontPanelVm;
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
            // With no cached view model, nothing is sent and Checked is left as it is. In that
            // case only ContextMenu_OnClosed unchecks the button.
            if (_vm != null)
            {
                var viewModel = _vm.PeakHoldInput;
                if (viewModel != null)
                {
                    var src = menuItem.DataContext;
                    // Any other item acts only if its header text equals "RESET" exactly, by a
                    // case-sensitive ordinal comparison. Reset also needs PeakHoldInput to be
                    // non-null, because it sits inside that check.
                    if (src is PhaseScopePeakHoldTime)
                    {
                        viewModel.RequestSetValue((int)src);
                    }
                    else if (menuItem.Header.ToString().Equals("RESET"))
                    {
                        _vm.PeakHoldReset.SendPress();
                    }
                }
                SetUnchecked();
            }
        }

        protected override void OnCheckedChanged(DependencyPropertyChangedEventArgs args)
        {
            base.OnCheckedChanged(args);
            if (Checked)
            {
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
            if (!ProcessUtil.ShouldHandleTouchEvents) return;
            RequestSetValue(sender as MenuItem);
        }
    }
}
