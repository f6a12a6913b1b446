/*
 * Shows the path instances of one path collection and decides on the requests its rows raise.
 * Before a row's format or DSP change is applied, it checks the collection's ExceedsAllowance. If
 * that reports true, the row's radio buttons or checkbox are reset instead. New paths from
 * NewPathInstanceControl are added through AddSinglePath. List selection is kept in step with the
 * view model's selected instance. Mouse or touch input marks this collection as the current one.
 * Previous/next requests from rows are answered by selecting the neighbouring item and returning
 * its control.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PRIRORA.NetworkTypes;
using PRIRORA.VirtualKeyboard;
using PRIRORA.ViewModel.ConsoleConfig;
using PRIRORA.WpfCustomControls;

#pragma warning disable 1591

namespace PRIRORA.FrontPanel.Controls.ConsoleConfiguration
{
    /// <summary>
    /// Interaction logic for PathTypeConfigurationControl.xaml
    /// </summary>
    public partial class PathTypeConfigurationControl
    {
        public PathTypeConfigurationControl()
        {
            InitializeComponent();
        }        

        private void NewPathInstanceControl_OnNewPathAdded(object sender, EventArgs e)
        {
            var pathCollectionViewModel = DataContext as PathCollectionViewModel;
            if (pathCollectionViewModel == null)
            {
                return;
            }

            var newPathInstanceControl = sender as NewPathInstanceControl;
            if (newPathInstanceControl == null)
            {
                return;
            }

            var eventArgs = e as FormatIdValueEventArgs;
            if (eventArgs == null)
            {
                return;
            }

            // The feed point stays None unless the collection's path type has feed points. In that
            // case it is read from the new-path control's popup button, and without a BusFeedPoint
            // there the add is abandoned.
            BusFeedPoint feedPoint = BusFeedPoint.None;
            if (pathCollectionViewModel.PathsType.HasFeedPoint)
            {
                var dataContext = newPathInstanceControl.FeedTypePopupButton.DataContext;
                if (!(dataContext is BusFeedPoint))
                {
                    return;
                }
                feedPoint = (BusFeedPoint) dataContext;
            }

            
            if (pathCollectionViewModel.AddSinglePath(feedPoint, eventArgs.FormatIdValue))
            {
                // Scrolling to the bottom happens only when AddSinglePath returns true.
                OrderedVisiblePathInstancesList.GetScrollViewer().ScrollToBottom();
            }
        }

        private void PathInstanceControl_OnRequestLocalFormatChange(object sender, EventArgs e)
        {
            var pathCollectionViewModel = DataContext as PathCollectionViewModel;
            if (pathCollectionViewModel == null)
            {
                return;
            }

            var eventArgs = e as FormatIdValueEventArgs;
            if (eventArgs == null)
            {
                return;
            }

            var pathInstanceControl = sender as PathInstanceControl;
            if (pathInstanceControl == null)
            {
                return;
            }

            var pathInstanceViewModel = pathInstanceControl.DataContext as PathInstanceViewModel;
            if (pathInstanceViewModel == null)
            {
                return;
            }

            FormatId format = eventArgs.FormatIdValue;
            // The change in component count between formats. For example, going from 2 to 6
            // components gives 4; going from 6 to 2 gives -4.
            int numExtraComponents = format.NumComponents - pathInstanceViewModel.Format.NumComponents;

            // Without CanCreatePaths, the delta is passed as both arguments to ExceedsAllowance.
            // With it, a path whose HasNoDsp is true passes 0 as the second argument, and any
            // other path passes the delta twice. On refusal, RefreshRadioButtons gets the current
            // format and SetLocalFormat is skipped.
            if (!pathCollectionViewModel.CanCreatePaths)
            {
                if (pathCollectionViewModel.ExceedsAllowance(numExtraComponents, numExtraComponents, false))
                {
                    pathInstanceControl.RefreshRadioButtons(pathInstanceViewModel.Format);
                    return;
                }
            }
            else
            {
                if (pathInstanceViewModel.HasNoDsp.HasValue && pathInstanceViewModel.HasNoDsp.Value)
                {
                    if (pathCollectionViewModel.ExceedsAllowance(numExtraComponents, 0, false))
                    {
                        pathInstanceControl.RefreshRadioButtons(pathInstanceViewModel.Format);
                        return;
                    }
                }
                else if (pathCollectionViewModel.ExceedsAllowance(numExtraComponents, numExtraComponents, false))
                {
                    pathInstanceControl.RefreshRadioButtons(pathInstanceViewModel.Format);
                    return;
                }
            }

            pathInstanceViewModel.SetLocalFormat(format);
        }

        private void PathInstanceControl_OnRequestLocalDspEnabledChange(object sender, EventArgs e)
        {
            var pathCollectionViewModel = DataContext as PathCollectionViewModel;
            if (pathCollectionViewModel == null)
            {
                return;
            }

            var eventArgs = e as BoolValueEventArgs;
            if (eventArgs == null)
            {
                return;
            }

            var pathInstanceControl = sender as PathInstanceControl;
            if (pathInstanceControl == null)
            {
                return;
            }

            var pathInstanceViewModel = pathInstanceControl.DataContext as PathInstanceViewModel;
            if (pathInstanceViewModel == null)
            {
                return;
            }

            bool enableDsp = eventArgs.BoolValue;
            // A formatted path asks for as many channels as its format has components. An
            // unformatted path counts as 1.
            int extraChannels = pathInstanceViewModel.IsFormatted ? pathInstanceViewModel.Format.NumComponents : 1;
            // Only enabling is checked against the allowance; disabling always goes through.
            // ToggleDspAllocation flips the state rather than setting it from enableDsp.
            if (enableDsp && pathCollectionViewModel.ExceedsAllowance(0, extraChannels, false))
            {
                pathInstanceControl.RefreshCheckBox(false);
                return;
            }

            pathInstanceViewModel.ToggleDspAllocation();
        }
        
        #region Selection Mechanics

        private void ListBoxItem_OnUnselected(object sender, RoutedEventArgs e)
        {
            var pathCollectionViewModel = DataContext as PathCollectionViewModel;
            if (pathCollectionViewModel == null)
            {
                return;
            }


            // When an item loses selection, the view model's selected instance is put back as the
            // ListBox selection if it is still in the list. This keeps the list following the view
            // model rather than its own clicks.
            if (this.OrderedVisiblePathInstancesList.Items.Contains(pathCollectionViewModel.SelectedPathInstance))
            {
                this.OrderedVisiblePathInstancesList.SelectedItem = pathCollectionViewModel.SelectedPathInstance;
            }
        }

        private void ListBoxItem_OnSelected(object sender, RoutedEventArgs e)
        {
            SelectPathInstance(sender);
        }

        /// <summary>
        /// The reselect event goes through the same path, so the selection is pushed to the view
        /// model again.
        /// </summary>
        private void ListBoxItem_OnReselected(object sender, RoutedEventArgs e)
        {
            SelectPathInstance(sender);
        }

        private void SelectPathInstance(object sender)
        {
            var capturedListBoxItem = sender as CapturingListBoxItem;
            if (capturedListBoxItem == null)
            {
                return;
            }

            var pathInstanceViewModel = capturedListBoxItem.DataContext as PathInstanceViewModel;
            if (pathInstanceViewModel == null)
            {
                return;
            }
            

            SelectPathInstanceViewModel(pathInstanceViewModel);
        }

        private void SelectPathInstanceViewModel(PathInstanceViewModel pathInstanceViewModel)
        {
            var pathViewModel = DataContext as PathCollectionViewModel;
            if (pathViewModel == null)
            {
                return;
            }

            pathViewModel.SetSelectedPathInstance(pathInstanceViewModel);
        }
        #endregion

        /// <summary>
        /// A left mouse press and a touch preview both mark this collection as the current one.
        /// </summary>
        private void PathTypeConfigurationControl_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            SelectPathCollection();
        }

        private void PathTypeConfigurationControl_OnPreviewTouchDown(object sender, TouchEventArgs e)
        {
            SelectPathCollection();
        }

        private void SelectPathCollection()
        {
            var pathCollectionViewModel = DataContext as PathCollectionViewModel;
            if (pathCollectionViewModel == null)
            {
                return;
            }

            pathCollectionViewModel.SetAsCurrentSelectedPathCollection();
        }

        private void PathInstanceControl_OnRequestFindPreviousPath(object sender, EventArgs e)
        {
            var eventArgs = e as PrevNextEventArgs;
            if (eventArgs != null)
            {
                eventArgs.PreviousOrNextTextBox = HandleFindPrevNext(sender, true);
            }
        }

        private void PathInstanceControl_OnRequestFindNextPath(object sender, EventArgs e)
        {
            var eventArgs = e as PrevNextEventArgs;
            if (eventArgs != null)
            {
                eventArgs.PreviousOrNextTextBox = HandleFindPrevNext(sender, false);
            }
        }

        private IHasPrevNext HandleFindPrevNext(object sender, bool isFindPrevious)
        {
            var currentPathInstanceControl = sender as PathInstanceControl;
            if (currentPathInstanceControl == null)
            {
                return null;
            }

            // The row's index is found through the item container generator, from the container
            // created for the row's view model.
            ItemContainerGenerator itemContainerGenerator = OrderedVisiblePathInstancesList.ItemContainerGenerator;

            DependencyObject currentPathInstanceControlDependency = itemContainerGenerator.ContainerFromItem(currentPathInstanceControl.DataContext);
            int selectedIndex = itemContainerGenerator.IndexFromContainer(currentPathInstanceControlDependency);

            // The list edge in the direction of travel. For example, with 5 items, going next from
            // index 4 or previous from index 0 returns null.
            int endOfList = isFindPrevious ? 0 : OrderedVisiblePathInstancesList.Items.Count - 1;
            if (selectedIndex == endOfList)
            {
                // It's the end of the line for this index of list, don't go further
                return null;
            }

            var pathInstanceViewModel = isFindPrevious ? OrderedVisiblePathInstancesList.Items[selectedIndex - 1] as PathInstanceViewModel : OrderedVisiblePathInstancesList.Items[selectedIndex + 1] as PathInstanceViewModel;

            // The neighbouring item becomes the selected instance before its control is searched
            // for.
            var pathViewModel = DataContext as PathCollectionViewModel;
            if (pathViewModel != null)
            {
                pathViewModel.SetSelectedPathInstance(pathInstanceViewModel);
            }

            return FindPathInstanceControl(pathInstanceViewModel);
        }


        private PathInstanceControl FindPathInstanceControl(PathInstanceViewModel pathViewModel)
        {
            if (pathViewModel == null)
            {
                return null;
            }

            // The item is scrolled into view first so that its row control can be found among the
            // list's visual children. The match is by DataContext, and null is returned when no
            // control matches.
            this.OrderedVisiblePathInstancesList.ScrollIntoView(pathViewModel);
            return this.OrderedVisiblePathInstancesList.GetVisualChildren<PathInstanceControl>().FirstOrDefault(p => p.DataContext == pathViewModel);
        }
    }
}
