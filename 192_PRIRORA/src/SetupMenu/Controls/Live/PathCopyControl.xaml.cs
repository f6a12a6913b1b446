/*
 * Shows and hides the copy popout and switches the path link mode between None and OneToMany. A
 * button click either reopens the popout for an active OneToMany mode or toggles the mode. At most
 * one LinkMode.ValueChanged subscription is kept, tracked by the viewModel field. Attaching
 * subscribes only when DataContext is the view model and nothing is already subscribed; detaching
 * clears the subscription. Each mode change sets the popout's visibility to match whether the mode
 * is OneToMany.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

using PRIRORA.NetworkTypes.Enums;
using PRIRORA.ViewModel.ChannelCopy;

namespace PRIRORA.SetupMenu.Controls.Live
{
    /// <summary>
    /// Interaction logic for PathCopyControl.xaml
    /// </summary>
    public partial class PathCopyControl : UserControl
    {
        /// <summary>
        /// View model whose LinkMode.ValueChanged currently has this control's handler. Null means
        /// no subscription, so AttachListeners may subscribe.
        /// </summary>
        private PathListLinkingAndCopyingViewModel viewModel = null;

        public PathCopyControl()
        {
            InitializeComponent();
        }

        #region Methods
        
        /// <summary>
        /// True only for OneToMany. The same test decides popout visibility and which mode a click
        /// switches to.
        /// </summary>
        private bool IsHoldingPopout(PathLinkMode linkMode)
        {
            return linkMode == PathLinkMode.OneToMany;
        }
        
        private void AttachListeners()
        {
            PathListLinkingAndCopyingViewModel pathListLinkViewModel = DataContext as PathListLinkingAndCopyingViewModel;
            // The viewModel == null check stops a later Loaded from adding a second handler after
            // a data-context change has already subscribed.
            if (pathListLinkViewModel != null && viewModel == null)
            {
                pathListLinkViewModel.LinkMode.ValueChanged += LinkMode_ValueChanged;
                viewModel = pathListLinkViewModel;
            }
        }

        private void DetachListeners()
        {
            if (viewModel != null)
            {
                viewModel.LinkMode.ValueChanged -= LinkMode_ValueChanged;
                viewModel = null;
            }
        }

        #endregion Methods

        #region Event Listeners

        private void PathCopyControl_OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Detaching first removes the handler from the old view model; AttachListeners alone
            // would do nothing while viewModel is still set.
            DetachListeners();
            AttachListeners();
        }

        private void PathCopyControl_OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            AttachListeners();
            CopyPopoutInvoker.IsPresentingPopoutChanged += CopyPopoutInvoker_IsPresentingPopoutChanged;
        }

        private void PathCopyControl_OnUnloaded(object sender, RoutedEventArgs routedEventArgs)
        {
            DetachListeners();
            CopyPopoutInvoker.IsPresentingPopoutChanged -= CopyPopoutInvoker_IsPresentingPopoutChanged;
        }

        private void CopyPopoutInvoker_IsPresentingPopoutChanged(object sender, NetworkTypes.BoolValueEventArgs e)
        {
        }
        
        private void PathCopyButton_OnClick(object sender, RoutedEventArgs e)
        {
            PathListLinkingAndCopyingViewModel pathListLinkViewModel = DataContext as PathListLinkingAndCopyingViewModel;
            if (pathListLinkViewModel != null)
            {
                // Example: the mode is OneToMany and the popout is closed, so the click only
                // reopens the popout and leaves the mode unchanged.
                if (IsHoldingPopout(pathListLinkViewModel.LinkMode.Value) && !CopyPopoutInvoker.IsPresentingPopout)
                {
                    CopyPopoutInvoker.IsPresentingPopout = true;
                    return;
                }

                // Otherwise the click toggles: OneToMany requests None, and any other mode (such
                // as OneToOne) requests OneToMany.
                pathListLinkViewModel.LinkMode.RequestSetValue(IsHoldingPopout(pathListLinkViewModel.LinkMode.Value) ? PathLinkMode.None : PathLinkMode.OneToMany);
            }
        }

        private void LinkMode_ValueChanged(object sender, EventArgs e)
        {
            PathListLinkingAndCopyingViewModel pathListLinkViewModel = DataContext as PathListLinkingAndCopyingViewModel;
            if (pathListLinkViewModel != null)
            {
                // Uses DataContext rather than sender. The popout is shown for OneToMany and
                // hidden for every other mode.
                CopyPopoutInvoker.IsPresentingPopout = IsHoldingPopout(pathListLinkViewModel.LinkMode.Value);
            }
        }

        #endregion Event Listeners
    }
}
