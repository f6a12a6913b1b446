/*
 * Drives a path link button and its popout for the OneToOne and Fast link modes. A press toggles
 * between None and OneToOne. A hold toggles the popout and, depending on FastSetupExpanded,
 * requests Fast or OneToOne. Every LinkMode change then closes the popout for a non-linking mode
 * or resizes it for the active linking mode. Listener attach and detach follow the same
 * single-subscription pattern, tracked by the viewModel field.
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
    /// Interaction logic for PathLinkControl.xaml
    /// </summary>
    public partial class PathLinkControl : UserControl
    {
        /// <summary>
        /// Popout height for Fast mode; PathLinkWindowHeight is the shorter height used for
        /// OneToOne.
        /// </summary>
        public const double FastSetupWindowHeight = 786.0;
        public const double PathLinkWindowHeight = 102.0;
        
        /// <summary>
        /// Holds the view model currently subscribed to; null means no subscription.
        /// </summary>
        private PathListLinkingAndCopyingViewModel viewModel = null;

        public PathLinkControl()
        {
            InitializeComponent();
        }

        #region Methods

        /// <summary>
        /// Both OneToOne and Fast count as linking; None, OneToMany and any other value do not.
        /// </summary>
        private bool IsSourcePathLinking(PathLinkMode linkMode)
        {
            return linkMode == PathLinkMode.OneToOne || linkMode == PathLinkMode.Fast;
        }

        private void AttachListeners()
        {
            PathListLinkingAndCopyingViewModel pathListLinkViewModel = DataContext as PathListLinkingAndCopyingViewModel;
            // The viewModel == null guard keeps Loaded and DataContextChanged from each adding a
            // handler.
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

        #region Event listeners

        private void PathLinkControl_OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Detach first so the handler leaves the old view model before the new DataContext is
            // attached.
            DetachListeners();
            AttachListeners();
        }

        private void PathLinkControl_OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            AttachListeners();
            LinkPopoutInvoker.IsPresentingPopoutChanged += LinkPopoutInvoker_IsPresentingPopoutChanged;
        }

        private void PathLinkControl_OnUnloaded(object sender, RoutedEventArgs routedEventArgs)
        {
            DetachListeners();
            LinkPopoutInvoker.IsPresentingPopoutChanged -= LinkPopoutInvoker_IsPresentingPopoutChanged;
        }

        private void LinkPopoutInvoker_IsPresentingPopoutChanged(object sender, NetworkTypes.BoolValueEventArgs e)
        {
        }

        private void PathLinkButton_OnPressReleased(object sender, RoutedEventArgs e)
        {
            PathListLinkingAndCopyingViewModel pathListLinkViewModel = DataContext as PathListLinkingAndCopyingViewModel;
            if (pathListLinkViewModel != null)
            {
                // Example: in Fast mode a press requests None, not OneToOne, because Fast counts
                // as linking.
                pathListLinkViewModel.LinkMode.RequestSetValue(IsSourcePathLinking(pathListLinkViewModel.LinkMode.Value) ? PathLinkMode.None : PathLinkMode.OneToOne);
            }
        }

        private void PathLinkButton_OnHoldReleased(object sender, RoutedEventArgs e)
        {
            PathListLinkingAndCopyingViewModel pathListLinkViewModel = DataContext as PathListLinkingAndCopyingViewModel;
            if (pathListLinkViewModel != null)
            {
                // The popout is toggled on every hold, before and regardless of the mode check
                // below.
                LinkPopoutInvoker.IsPresentingPopout = !LinkPopoutInvoker.IsPresentingPopout;

                // A mode is requested when not linking, or whenever fast setup is expanded. For
                // example, OneToOne with FastSetupExpanded true requests Fast, while OneToOne with
                // it false leaves the mode alone.
                if(!IsSourcePathLinking(pathListLinkViewModel.LinkMode.Value) || pathListLinkViewModel.FastSetupExpanded)
                {
                    pathListLinkViewModel.LinkMode.RequestSetValue(pathListLinkViewModel.FastSetupExpanded ? PathLinkMode.Fast : PathLinkMode.OneToOne);
                }
            }
        }
        

        private void LinkMode_ValueChanged(object sender, EventArgs e)
        {
            PathListLinkingAndCopyingViewModel pathListLinkViewModel = DataContext as PathListLinkingAndCopyingViewModel;
            if (pathListLinkViewModel != null)
            {
                // For any non-linking mode the popout is closed and no sizing happens; only the
                // two linking modes below resize it.
                if(!IsSourcePathLinking(pathListLinkViewModel.LinkMode.Value))
                { 
                    LinkPopoutInvoker.IsPresentingPopout = false;
                    return;
                }

                if(pathListLinkViewModel.LinkMode.Value == PathLinkMode.Fast)
                {
                    // Fast mode gets the taller FastSetupWindowHeight, with the remaining
                    // arguments passed as 0.0 and 54.0.
                    LinkPopoutInvoker.SetPopoutWindowHeightAndOffset(FastSetupWindowHeight, 0.0, 54.0);
                    return;
                }

                if(pathListLinkViewModel.LinkMode.Value == PathLinkMode.OneToOne)
                {
                    // OneToOne gets PathLinkWindowHeight with both remaining arguments 0.0.
                    LinkPopoutInvoker.SetPopoutWindowHeightAndOffset(PathLinkWindowHeight, 0.0, 0.0);
                    return;
                }
            }
        }

        #endregion Event listeners
    }
}
