/*
 * A meter display tree node whose touch-down and left-button-down handlers either send the view
 * model's link switch on directly in quick-link mode or pass this strip to the selection manager;
 * through ISelectionStrip it also exposes that switch and whether touches are over it.
 */
using System.Windows.Controls;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.ViewModel.Channel;
using System.Windows.Input;
using PRIRORA.NetworkTypes.Enums;

namespace MetersDisplay {
	/// <summary>
	/// Interaction logic for MeterDisplay.xaml
	/// </summary>
	public partial class TreeNodeSettingsSymbolSite : ISelectionStrip {
		/// <summary>
		/// Set only from outside through the interface property; must be assigned before a
		/// non-quick-link press, since BatchBuildQueue dereferences it.
		/// </summary>
		ISelectionManager _selectionManager;

        public TreeNodeSettingsSymbolSite()
        {
            InitializeComponent();
        }

        ISelectionManager ISelectionStrip.SelectionManager
        {
            get { return _selectionManager; }
            set { _selectionManager = value; }
        }
        /// <summary>
        /// Null when DataContext is not a MeterDisplayViewModel.
        /// </summary>
        LedSwitchAssignerControlViewModel ISelectionStrip.SelectSwitch => (DataContext as MeterDisplayViewModel)?.LinkSelect;
        bool ISelectionStrip.HasTouches => AreAnyTouchesOver;

        private void BatchBuildQueue()
        {
            // Does nothing until the DataContext is an MeterDisplayViewModel.
            if(!(DataContext is MeterDisplayViewModel model))
                return;

            // Quick-link mode bypasses the selection manager entirely.
            if (model.LinkMode.Value == PathLinkMode.QuickLink)
            {
                model.LinkSelect.SendOn();
                return;
            }

            ((ISelectionStrip)this).SelectionManager.PerformManagedSelection(this);
        }

        private void MeterDisplay_OnTouchDown(object sender, TouchEventArgs e)
        {
            BatchBuildQueue();
		}

        private void MeterDisplay_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // WPF promotes touches to mouse events carrying a stylus device, so without this check
            // one touch would run BatchBuildQueue twice.
            if (e.StylusDevice != null) 
                return; // let OnTouchDown handle it

            BatchBuildQueue();
		}
    }
}
