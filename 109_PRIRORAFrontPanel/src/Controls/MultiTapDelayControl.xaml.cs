/*
 * Builds one hold button per delay tap from the multi-tap delay view model given as DataContext.
 * On each DataContext change outside the designer, a view model of the right type is stored, its
 * tap count is copied into NumTaps, and the button panel is rebuilt. Null or other DataContext
 * values are ignored and leave the previous buttons in place. Each button binds to the matching
 * entries of the view model's TapSelect and TapSelectMultiSwitch lists.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using PRIRORA.Effects.ViewModels.Delay.MultiTapDelay;
using PRIRORA.GUIFramework.Assigner;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.FrontPanel.Controls
{
    public partial class MultiTapDelayControl : UserControl
    {
        private int m_numTaps;
        private MultiTapDelayMainViewVm m_dataContext;
       
        public MultiTapDelayControl()
        {
            // Attached before InitializeComponent, so a DataContext assigned while the XAML loads
            // also reaches the handler.
            DataContextChanged += OnDataContextChanged;
            InitializeComponent();
        }

        /// <summary>
        /// True once NumTaps has been assigned, even to zero, so callers can tell an unset count
        /// from a count of zero.
        /// </summary>
        public bool NumTapsSet
        {
            get;
            private set;
        }

        public int NumTaps
        {
            get { return m_numTaps; }
            set
            {
                m_numTaps = value;
                NumTapsSet = true;
            }
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }

            object o = DataContext;

            if (o == null)
            {
                return;
            }

            var vm = o as MultiTapDelayMainViewVm;
            if (vm == null)
            {
                return;
            }

            m_dataContext = vm;
            NumTaps = m_dataContext.NumTaps;

            ConfigureTapControls();
        }

        private void ConfigureTapControls()
        {
            // Cleared first so a new view model replaces the old buttons instead of adding to
            // them.
            m_tapButtonPanel.Children.Clear();

            // A single tap needs no selector, so the grid is collapsed; with NumTaps 4 the loop
            // makes buttons T1 to T4 bound to indices 0 to 3.
            if (m_numTaps > 1)
            {
                m_tapButtonGrid.Visibility = Visibility.Visible;
                for (int i = 0; i < m_numTaps; i++)
                {
                    // TapSelect and TapSelectMultiSwitch must each hold at least NumTaps entries,
                    // and each multi-switch entry must implement IHasLedSwitchViewModels.
                    var holdButton = new MultiLedSwitchHoldButtonView
                                         {
                                             Content = $"T{i + 1}",
                                             HoldButtonStyle = (Style)FindResource("FX.HeaderHoldForMenuButtonStyle"),
                                             DataContext = m_dataContext.TapSelect[i],
                                             MultiSwitchViewModel = (IHasLedSwitchViewModels)m_dataContext.TapSelectMultiSwitch[i]
                                         };
                    // FindResource searches upward from this control and throws if the style key
                    // is not found.
                    holdButton.SetValue(MultiSwitchContextMenuService.ContextMenuStyleProperty, FindResource(MultiSwitchContextMenuService.ContextMenuStyleKey));
                    m_tapButtonPanel.Children.Add(holdButton);
                }
            }
            else
            {
                m_tapButtonGrid.Visibility = Visibility.Collapsed;
            }
        }
    }
}
