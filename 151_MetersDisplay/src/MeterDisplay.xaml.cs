/*
 * Selects a meter strip on a touch or left mouse press: in SignalPath link mode it sends on the
 * data context's link select switch, otherwise it hands this strip to the SelectionManager set
 * through ISelectionStrip.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Enums;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.ViewModel.Channel;

namespace MetersDisplay
{
    public partial class VectorManagerEditorSerializer : ISelectionStrip
    {
        ISelectionManager ISelectionStrip.SelectionManager { get; set; }
        /// <summary>
        /// Null when DataContext is not a DialogListEditorSerializer.
        /// </summary>
        LedSwitchAssignerControlViewModel ISelectionStrip.SelectSwitch => (DataContext as DialogListEditorSerializer)?.LinkSelect;
        bool ISelectionStrip.HasTouches => AreAnyTouchesOver;
        
        public VectorManagerEditorSerializer()
        {
            InitializeComponent();
        }

        void PerformSelection()
        {
            if (!(DataContext is DialogListEditorSerializer tm)) return;
            // Other link modes call SelectionManager, so it must be assigned before the first
            // press.
            if (tm.LinkMode.Value == PathLinkMode.SignalPath)
            {
                tm.LinkSelect.SendOn();
            }
            else
            {
                ((ISelectionStrip)this).SelectionManager.PerformManagedSelection(this);
            }
        }
        
        private void MeterDisplay_OnTouchDown(object sender, TouchEventArgs e)
        {
            PerformSelection();
        }

        private void MeterDisplay_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Touch-promoted mouse presses carry a StylusDevice, so skipping them stops one touch
            // from selecting twice.
            if (e.StylusDevice != null) return; // ignore touch, let touch to trigger things
            PerformSelection();
        }
    }
}
