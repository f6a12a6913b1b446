using System.Windows;
using System.Windows.Controls;
using PRIRORA.WpfCustomControls;
using PRIRORA.MelleNor.ViewModels.Live;
using PRIRORA.UIFramework;

namespace PRIRORA.MelleNor.Controls.Live
{
    /// <summary>
    /// User Control used to interact with the XY Routing GUI
    /// </summary>
    public partial class MelleNorMenu : UserControl
    {
        #region Constructors

        /// <summary>
        /// Constructor for MelleNorMenu. Initializes component
        /// </summary>
        public MelleNorMenu() =>
            InitializeComponent();

        #endregion Constructors

        #region Event Handling

        #region Button Events

        #region Paging Events

        /// <summary>
        /// This method defines the messages that are sent from the UI elements when
        /// paging left, right, up, or down.
        /// </summary>
        /// <param name="sender">Object that was clicked</param>
        /// <param name="e">Routed event arguments</param>
        private void ScrollButton_OnClick(object sender, RoutedEventArgs e)
        {
            // A click raised by anything other than a PriroraButton leaves this null, and the
            // handler then does nothing.
            PriroraButton viewSender = sender as PriroraButton;
            MelleNorViewModel thisViewModel = DataContext as MelleNorViewModel;

            // Without a MelleNorViewModel as DataContext, for example before binding, there is no
            // table to page, so the click is ignored.
            if (viewSender == null || thisViewModel == null)
                return;

            // Each button is matched by reference against the named elements, and at most one
            // branch can match. A button wired to this handler but not listed here has no effect.
            if (viewSender == ScrollLeftButton)
                thisViewModel.PageTable(PageDirection.Left);

            if (viewSender == ScrollRightButton)
                thisViewModel.PageTable(PageDirection.Right);

            if (viewSender == ScrollUpButton)
                thisViewModel.PageTable(PageDirection.Up);

            if (viewSender == ScrollDownButton)
                thisViewModel.PageTable(PageDirection.Down);

            // The view toggles share the paging entry point and pass their own PageDirection
            // values instead of having separate handlers.
            if (viewSender == ActiveNamesbutton)
                thisViewModel.PageTable(PageDirection.ActiveNames);

            if (viewSender == EnabledColorButton)
                thisViewModel.PageTable(PageDirection.EnabledColor);

            if (viewSender == HideInactiveButton)
                thisViewModel.PageTable(PageDirection.HideInactiveRows);

            if (viewSender == KeywordsButton)
                thisViewModel.PageTable(PageDirection.Keywords);
        }

        #endregion Paging Events

        /// <summary>
        /// Click event for align selected button.
        /// </summary>
        private void AlignSelected_OnClick(object sender,
            RoutedEventArgs e)
        {
            // Pattern matching also rejects a null DataContext, so the call below runs only
            // against a MelleNorViewModel.
            if (!(DataContext is MelleNorViewModel thisContext))
                return;

            thisContext.AlignSelectedCell();
        }

        /// <summary>
        /// Click event for home button.
        /// </summary>
        private void Home_OnClick(object sender,
            RoutedEventArgs e)
        {
            // Uses the same guard as AlignSelected_OnClick, so home does nothing until the view
            // model is bound.
            if (!(DataContext is MelleNorViewModel thisContext))
                return;

            thisContext.HomeAlignGrid();
        }

        #endregion Button Events

        #endregion Event Handling
    }
}
