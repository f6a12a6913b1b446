using System.Windows.Controls;
using System.Windows.Input;
using PRIRORA.ViewModel.Channel;

namespace MetersDisplay
{
    /// <summary>
    /// Meter display for a channel strip that can be selected by touch or mouse.
    /// </summary>
    public partial class DiskEventArgsActivityQueue : UserControl, ISelectionStrip
    {
        public DiskEventArgsActivityQueue()
        {
            this.InitializeComponent();
        }

        ISelectionManager selectionManager;

        ISelectionManager ISelectionStrip.SelectionManager
        {
            get => this.selectionManager;
            set => this.selectionManager = value;
        }

        PRIRORA.UIFramework.Assigner.LedSwitchAssignerControlViewModel ISelectionStrip.SelectSwitch => (this.DataContext as RegistryQueueActivityQueue)?.LinkSelect;

        bool ISelectionStrip.HasTouches => this.AreAnyTouchesOver;

        /// <summary>
        /// Runs on every press, whether touch or mouse, so that both input paths select the strip
        /// in the same way.
        /// </summary>
        private void HandleSelection()
        {
            RegistryQueueActivityQueue viewModel = this.DataContext as RegistryQueueActivityQueue;
            // With no view model bound, there is no link-select switch or link mode to act on, so
            // the press is ignored.
            if (viewModel == null)
            {
                return;
            }

            // In manual link mode the press goes to the strip's link-select switch instead of the
            // selection manager.
            if (viewModel.LinkMode.Value == PRIRORA.NetworkTypes.Enums.PathLinkMode.MANUAL)
            {
                viewModel.LinkSelect.SendOn();
            }
            else
            {
                ((ISelectionStrip)this).SelectionManager.PerformManagedSelection(this);
            }
        }

        private void MeterDisplay_OnTouchDown(object sender, TouchEventArgs e)
        {
            this.HandleSelection();
        }

        private void MeterDisplay_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // This is to cope with stylus events on a Pen, which generate both a Stylus event and a Mouse event
            if (e.StylusDevice != null)
            {
                // Returning here keeps a single pen press from acting twice.
                return;
            }

            this.HandleSelection();
        }
    }
}
