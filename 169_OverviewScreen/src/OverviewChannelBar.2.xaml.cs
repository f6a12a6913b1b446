using System.Windows;
using System.Windows.Input;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;
using PRIRORA.ViewModel.Channel;
using PRIRORA.NetworkTypes.Enums;

namespace OverviewScreen
{
    /// <summary>
    /// Interaction logic for OverviewChannelbar.xaml
    /// </summary>
    public partial class OverviewChannelBar : ISelectionStrip
    {
        #region ISelectionStrip Members

        /// <summary>
        /// Backing field for the explicit interface property; the bank's owner assigns it, and it
        /// stays null until then.
        /// </summary>
        private ISelectionManager selectionManager;
        ISelectionManager ISelectionStrip.SelectionManager
        {
            get { return selectionManager; }
            set { selectionManager = value; }
        }

        /// <summary>
        /// Gets the selection switch object.
        /// </summary>
        /// <value>The select switch.</value>
        LedSwitchAssignerControlViewModel ISelectionStrip.SelectSwitch
        {
            // Returns null when the data context is not an overview channel view model.
            get { return (DataContext as OverviewChannelViewModel)?.GlobalStripControlsSelectSwitch; }
        }

        /// <summary>
        /// Gets whether or not there is an active capacitive or resistive touch over this
        /// element.
        /// </summary>
        /// <value><c>true</c> if any touch is over; otherwise, <c>false</c>.</value>
        bool ISelectionStrip.HasTouches => AreAnyTouchesOver;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="OverviewChannelBar" /> class.
        /// </summary>
        public OverviewChannelBar()
        {
            InitializeComponent();
        }

        private void EnableSelection()
        {
            // Selection relies on the main window's data context being the overview screen view
            // model; the cast on the next line throws if it is not.
            PriroraAssert.Assert(Application.Current.MainWindow?.DataContext is OverviewScreenViewModel);
            var mode = ((OverviewScreenViewModel) Application.Current.MainWindow.DataContext).OverviewScreenControlsLinkMode.Value;

            // When not linked, only this channel is selected, and nothing happens if the strip has
            // no channel view model. Any other link mode hands the choice to the shared selection
            // manager, which must be set by then.
            if (mode == PathLinkMode.NotLinked)
            {
                (DataContext as OverviewChannelViewModel)?.OverviewBarSelect.SendOn();
            }
            else
            {
                ((ISelectionStrip) this).SelectionManager.PerformManagedSelection(this);
            }
        }

        /// <summary>
        /// Overviews the channel bar_ on got focus.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs" /> instance containing the event data.</param>
        private void OverviewChannelBar_OnGotFocus(object sender, RoutedEventArgs e)
        {
            // Focus, touch and mouse all lead to the same selection, so several may fire for one
            // press.
            EnableSelection();
        }

        /// <summary>
        /// Overviews the channel bar_ on preview touch down.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="TouchEventArgs" /> instance containing the event data.</param>
        private void OverviewChannelBar_OnPreviewTouchDown(object sender, TouchEventArgs e)
        {
            EnableSelection();
        }

        /// <summary>
        /// Overviews the channel bar_ on mouse left button down.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="MouseButtonEventArgs" /> instance containing the event data.</param>
        private void OverviewChannelBar_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // For some reason we get this event twice when pressong with a pen,
            // so only handle mouse events. We use the PreviewTouchDown for those
            if (e.StylusDevice != null)
            {
                // A pen press also raises this mouse event, so stylus-driven events are ignored
                // here and left to the touch handler, keeping one selection per press.
                return;
            }

            EnableSelection();
        }
    }
}
