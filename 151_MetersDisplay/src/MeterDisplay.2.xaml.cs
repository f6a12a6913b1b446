/*
 * Provides a meter strip that a touch, or a left mouse press not coming from a stylus, selects.
 * With no path link, the strip's own select switch is sent on; with a link, the selection is
 * handed to the selection manager. Nothing happens while DataContext is not a
 * MeterDisplayViewModel.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PRIRORA.NetworkTypes.Enums;
using PRIRORA.ViewModel.Channel;

namespace MetersDisplay
{
    /// <summary>
    /// Interaction logic for MeterDisplay.xaml
    /// </summary>
    public partial class MeterDisplay : ISelectionStrip
    {
        /// <summary>
        /// Assigned from outside through the explicit ISelectionStrip property; HandleSelection
        /// uses it without a null check for linked strips.
        /// </summary>
        private ISelectionManager m_SelectionManager;

        public MeterDisplay()
        {
            InitializeComponent();
        }

        ISelectionManager ISelectionStrip.SelectionManager
        {
            get { return this.m_SelectionManager; }
            set { this.m_SelectionManager = value; }
        }

        PRIRORA.UIFramework.Assigner.LedSwitchAssignerControlViewModel ISelectionStrip.SelectSwitch
        {
            // Yields null when DataContext is not a MeterDisplayViewModel.
            get { return (this.DataContext as MeterDisplayViewModel)?.LinkSelect; }
        }

        bool ISelectionStrip.HasTouches { get { return this.AreAnyTouchesOver; } }

        private void HandleSelection()
        {
            var viewModel = this.DataContext as MeterDisplayViewModel;
            if (viewModel == null)
            {
                return;
            }

            if (viewModel.LinkMode.Value == PathLinkMode.NoLink)
            {
                viewModel.LinkSelect.SendOn();
            }
            else
            {
                ((ISelectionStrip) this).SelectionManager.PerformManagedSelection(this);
            }
        }

        private void MeterDisplay_OnTouchDown(object sender, TouchEventArgs e)
        {
            HandleSelection();
        }

        private void MeterDisplay_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Mouse presses promoted from stylus or touch input carry a StylusDevice; skipping
            // them keeps one touch from selecting twice, once here and once in
            // MeterDisplay_OnTouchDown.
            if (e.StylusDevice != null)
                return;

            HandleSelection();
        }
    }
}
