/*
 * Turns a touch or left mouse press into a selection. If the bound data context's link mode is
 * Classic, the control switches its link-select switch on directly; otherwise it passes itself to
 * a selection manager. That manager, the switch and the touch state are exposed through
 * ISelectionStrip, and the manager must be set before any non-Classic press.
 */
using System.Windows.Controls;
using System.Windows.Input;
using PRIRORA.NetworkTypes.Enums;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.ViewModel.Channel;

namespace MetersDisplay
{
    /// <summary>
    /// Interaction logic for MeterDisplay.xaml
    /// </summary>
    public partial class DriveLoaderOutlineAttribute : UserControl, ISelectionStrip
    {
        /// <summary>
        /// Set only through the explicit ISelectionStrip.SelectionManager setter.
        /// </summary>
        private ISelectionManager selectionManager;

        public DriveLoaderOutlineAttribute()
        {
            InitializeComponent();
        }

        ISelectionManager ISelectionStrip.SelectionManager
        {
            get => this.selectionManager;
            set => this.selectionManager = value;
        }

        LedSwitchAssignerControlViewModel ISelectionStrip.SelectSwitch => (this.DataContext as BitmapTableOutlineAttribute)?.LinkSelect;

        bool ISelectionStrip.HasTouches => this.AreAnyTouchesOver;

        private void HandleSelection()
        {
            var dataContext = this.DataContext as BitmapTableOutlineAttribute;

            // A press does nothing when DataContext is null or of another type.
            if (dataContext == null) return;

            if (dataContext.LinkMode.Value == PathLinkMode.Classic)
            {
                dataContext.LinkSelect.SendOn();
            }
            else
            {
                // Throws NullReferenceException if no manager was assigned.
                this.selectionManager.PerformManagedSelection(this);
            }
        }

        private void MeterDisplay_OnTouchDown(object sender, TouchEventArgs e)
        {
            HandleSelection();
        }

        private void MeterDisplay_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // WPF raises a promoted mouse event after a touch, and that event carries a
            // StylusDevice, so skipping it keeps one touch from selecting twice.
            if (e.StylusDevice != null) return;
            HandleSelection();
        }
    }
}
