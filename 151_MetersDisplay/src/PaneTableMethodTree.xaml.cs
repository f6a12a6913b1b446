using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using PRIRORA.ViewModel.Users;
using PRIRORA.Severity;
using PRIRORA.UIFramework.Assigner;

using PRIRORA.ViewModel.Channel;
namespace MetersDisplay
{
    /// <summary>
    /// Interaction logic for MeterDisplay.xaml
    /// </summary>
    public partial class PaneTableMethodTree : UserControl, ISelectionStrip
    {
        private ISelectionManager _SelectionManager;

        public PaneTableMethodTree()
        {
            InitializeComponent();

        }

        #region ISelectionStrip Members

        ISelectionManager ISelectionStrip.SelectionManager
        {
            get { return this._SelectionManager; }
            set { this._SelectionManager = value; }
        }

        LedSwitchAssignerControlViewModel ISelectionStrip.SelectSwitch
        {
            // Null when DataContext is not a MenuSerializerMethodTree.
            get { return (this.DataContext as MenuSerializerMethodTree)?.LinkSelect; }
        }

        bool ISelectionStrip.HasTouches
        {
            get { return this.AreAnyTouchesOver; }
        }

        #endregion


        /// <summary>
        /// Does nothing unless DataContext is a MenuSerializerMethodTree. Outside hard-link mode,
        /// SelectionManager must be assigned first, because it is used without a null check.
        /// </summary>
        private void EnableSelection()
        {
            var MenuSerializer = DataContext as MenuSerializerMethodTree;
            if (MenuSerializer == null)
                return;

            // We currently mimmick this panes select button when the pane is clicked in networked mode
            if (MenuSerializer.LinkMode.Value == PRIRORA.NetworkTypes.Enums.PathLinkMode.HardLink)
            {
                // mimmick this panes select button when the pane is clicked in networked mode
                MenuSerializer.LinkSelect.SendOn();
            }
            else
            {
                // mimmick soft select if panel is clicked on in DSC mode
                (this as ISelectionStrip).SelectionManager.PerformManagedSelection(this as ISelectionStrip);
            }
        }

        private void MeterDisplay_OnTouchDown(object sender, TouchEventArgs e)
        {
            EnableSelection();
        }

        private void MeterDisplay_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // WPF promotes touch and stylus input to mouse events, and those carry a StylusDevice.
            // Returning here keeps a single tap from selecting twice, since TouchDown already
            // handled it.
            if (e.StylusDevice != null)
                return;

            EnableSelection();
        }
    }
}
