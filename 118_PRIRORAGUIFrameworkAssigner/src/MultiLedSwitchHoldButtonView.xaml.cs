using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.WpfCustomControls;

namespace PRIRORA.GUIFramework.Assigner
{
    /// <summary>
    /// The view of a set of LED switches on one hold button: on load it builds the control of its
    /// DataContext (the switch a short press presses) in the inherited scope (AssignerControlView);
    /// a held press opens a menu of MultiSwitchViewModel's switches, built as it opens (styled by
    /// MultiSwitchContextMenuService's ContextMenuStyle), each item showing its switch's legend and LED
    /// and pressing it when chosen.
    /// </summary>
    public partial class MultiLedSwitchHoldButtonView : AssignerControlView
    {
        public MultiLedSwitchHoldButtonView()
        {
            InitializeComponent();
            SetDefaultAssignerControlViewModelBindings();
            AddHandler(HoldButton.HoldReleasedEvent, new RoutedEventHandler(OnHoldReleased));
        }

        /// <summary>
        /// Null by default, so the hold button keeps its default style unless one is given.
        /// </summary>
        public static readonly DependencyProperty HoldButtonStyleProperty =
            DependencyProperty.Register("HoldButtonStyle", typeof(Style),
                typeof(MultiLedSwitchHoldButtonView), new UIPropertyMetadata(null));

        public Style HoldButtonStyle
        {
            get { return (Style)GetValue(HoldButtonStyleProperty); }
            set { SetValue(HoldButtonStyleProperty, value); }
        }

        /// <summary>
        /// The switches a held press offers; with none, a held press does nothing.
        /// </summary>
        public static readonly DependencyProperty MultiSwitchViewModelProperty =
            DependencyProperty.Register("MultiSwitchViewModel", typeof(IHasLedSwitchViewModels),
                typeof(MultiLedSwitchHoldButtonView), new UIPropertyMetadata(null));

        public IHasLedSwitchViewModels MultiSwitchViewModel
        {
            get { return (IHasLedSwitchViewModels)GetValue(MultiSwitchViewModelProperty); }
            set { SetValue(MultiSwitchViewModelProperty, value); }
        }

        private void OnHoldReleased(object sender, RoutedEventArgs e)
        {
            var multiSwitch = MultiSwitchViewModel;
            if (multiSwitch == null)
                return;

            var menu = new ContextMenu { PlacementTarget = this, Placement = PlacementMode.Bottom };
            var menuStyle = (Style)GetValue(MultiSwitchContextMenuService.ContextMenuStyleProperty);
            if (menuStyle != null)
                menu.Style = menuStyle;
            foreach (var ledSwitch in multiSwitch.Switches)
            {
                menu.Items.Add(new MenuItem
                {
                    Header = ledSwitch.LongFunctionLegend,
                    IsChecked = ledSwitch.BoolLedState,
                    Command = ledSwitch.ActualPressCommand
                });
            }
            menu.IsOpen = true;
            e.Handled = true;
        }
    }
}
