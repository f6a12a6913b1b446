/*
 * Code-behind for a horizontally scrolling disk list with left and right scroll buttons whose
 * enabled state and visibility follow the list's scroll position. On load it refreshes the buttons
 * and, when an item source is set, refreshes them again on every collection change. Each click
 * moves the offset by one and passes that new offset straight to the refresh, rather than reading
 * it back from the scroll viewer.
 */
using System.Windows;
using System.Windows.Controls;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.FileBrowser;
using PRIRORA.WpfCustomControls;

namespace PRIRORA.ChannelView.Controls.Live.DetailsWindow
{
	/// <summary>
	/// Interaction logic for LiveDiskSelectionView.xaml
	/// </summary>
	public partial class LiveDiskSelectionView : UserControl
	{
		public LiveDiskSelectionView()
		{
			InitializeComponent();
		}

		private void DiskList_OnLoaded(object sender, RoutedEventArgs e)
		{
			UpdateButtonVisibility();
			// The cast requires the item source to be a
			// RangeEnabledObservableCollection<SelectableDiskInfoViewModel>; any other collection
			// type throws InvalidCastException here.
			if (DiskList.ItemsSource != null)
			{
				((RangeEnabledObservableCollection<SelectableDiskInfoViewModel>) DiskList.ItemsSource).CollectionChanged += (s, eventArgs) => { UpdateButtonVisibility(); };
			}
		}

		private void ScrollLeftButton_OnClick(object sender, RoutedEventArgs e)
		{
			// With no scroll viewer the null-propagation yields null and the offset falls back to
			// 0.
			double newOffset = DiskList.GetScrollViewer()?.ContentHorizontalOffset - 1 ?? 0;
			DiskList.GetScrollViewer().ScrollToHorizontalOffset(newOffset);
			UpdateButtonVisibility(newOffset);
		}

		private void ScrollRightButton_OnClick(object sender, RoutedEventArgs e)
		{
			double newOffset = DiskList.GetScrollViewer()?.ContentHorizontalOffset + 1 ?? 0;
			DiskList.GetScrollViewer().ScrollToHorizontalOffset(newOffset);
			UpdateButtonVisibility(newOffset);
		}

		private void UpdateButtonVisibility(double? toOffset = null)
		{
			if (DiskList.ItemsSource == null)
			{
				ScrollLeftButton.Visibility = ScrollRightButton.Visibility = Visibility.Collapsed;
				return;
			}

			// Forcing layout first makes ScrollableWidth and the offset reflect items that were
			// just added or removed.
			DiskList.GetScrollViewer()?.UpdateLayout();
			double? actualOffset = toOffset ?? DiskList.GetScrollViewer()?.ContentHorizontalOffset;
			double? scrollableWidth = DiskList.GetScrollViewer()?.ScrollableWidth;

			// Enabled only when both values are known and there is room left; for example, offset
			// 3 with scrollable width 3 disables it.
			ScrollRightButton.IsEnabled = actualOffset < scrollableWidth && actualOffset != null && scrollableWidth != null;
			// A null offset also counts as not 0, so the left button stays enabled when no scroll
			// viewer is found.
			ScrollLeftButton.IsEnabled = actualOffset != 0;

			// Hidden rather than Collapsed keeps the buttons' space in the layout when neither
			// direction can scroll.
			ScrollLeftButton.Visibility = ScrollRightButton.Visibility = !ScrollLeftButton.IsEnabled && !ScrollRightButton.IsEnabled ? Visibility.Hidden : Visibility.Visible;
		}
	}
}
