/*
 * A WPF control implementing ISelectionStrip that selects itself on touch or left mouse press.
 * With link mode None it sends the DataContext's link-select switch on directly; otherwise it
 * passes itself to the selection manager, which must be assigned through the interface first.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PRIRORA.NetworkTypes.Enums;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.ViewModel.Channel;
using PRIRORA.ViewModel.Channel.IndicatorStrip;

namespace MetersDisplay
{
    /// <summary>
    /// VM: <see cref="AspectTokenDriveConverter"/>
    /// </summary>
    public partial class AssistantOptionsDriveConverter : ISelectionStrip
    {
        /// <summary>
        /// Set only through the explicit ISelectionStrip property and null until then; HandleSelect
        /// dereferences it whenever link mode is not None.
        /// </summary>
        private ISelectionManager selectionManager;


        public AssistantOptionsDriveConverter()
        {
            InitializeComponent();
        }

        ISelectionManager ISelectionStrip.SelectionManager
        {
            get => selectionManager;
            set => selectionManager = value;
        }
        LedSwitchAssignerControlViewModel ISelectionStrip.SelectSwitch
        {
            // Null when DataContext is not the expected view model.
            get { return (DataContext as AspectTokenDriveConverter)?.LinkSelect; }
        }
        bool ISelectionStrip.HasTouches => AreAnyTouchesOver;

        private void HandleSelect()
        {
            var ch = DataContext as AspectTokenDriveConverter;
            if (ch == null)
            {
                return;
            }
            if (ch.LinkMode.Value == PathLinkMode.None)
            {
                ch.LinkSelect.SendOn();
                return;
            }
            ((ISelectionStrip)this).SelectionManager.PerformManagedSelection(this);
        }

        private void MeterDisplay_OnTouchDown(object sender, TouchEventArgs e)
        {
            this.HandleSelect();
        }

        private void MeterDisplay_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Mouse events promoted from touch carry a StylusDevice, so returning here stops one
            // touch from selecting twice.
            if (e.StylusDevice != null)
            {
                return;
            }
            this.HandleSelect();
        }
    }
}
